/*
 * Drives a read-only jobsite detail screen. Address and IsLocationSet are derived from the record
 * and re-announced whenever it is replaced, and four commands are wired in the constructor. Verify
 * opens a dialog. Unverify asks for confirmation and then writes the record back with its current
 * coordinates and a NotVerified status, under a loading dialog. Map opens the site's coordinates
 * in the platform map app. Copy builds a multi-line summary, puts it on the clipboard and opens
 * the share sheet.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Models;
using RapidServiceRequest.Resx;
using RapidServiceRequest.Services;
using RapidServiceRequest.Views.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RapidServiceRequest.ViewModels.Jobsites
{
	public class JobsiteDetailViewModel: BaseViewModel
    {
        /// <summary>
        /// Kept as a field so the finally block in UnverifyJobsite can hide whichever loading
        /// dialog was shown last.
        /// </summary>
        LoadingDialogView loadingDialog;

        private Jobsite jobsite;

        public Jobsite Jobsite
        {
            get => jobsite;

            set
            {
                SetProperty(ref jobsite, value);
                OnPropertyChanged(nameof(Address));
                OnPropertyChanged(nameof(IsLocationSet));
            }
        }

        public Command VerifyJobsiteCommand { get; set; }
        public Command UnverifyJobsiteCommand { get; set; }
        public Command MapJobsiteCommand { get; set; }
        public Command CopyJobsiteCommand { get; set; }

        /// <summary>
        /// State and postal code are dropped when blank. For example, Location "12 Main", City
        /// "Town", State "" and PostalCode "123" give "12 Main, Town 123".
        /// </summary>
        public string Address => Jobsite?.Location + ", " + Jobsite?.City +
                                 (Jobsite?.State.IsNullOrWhitespace() == true ? "" : ", " + Jobsite?.State) +
                                 (Jobsite?.PostalCode.IsNullOrWhitespace() == true ? "" : " " + Jobsite?.PostalCode);

        /// <summary>
        /// Zero for both coordinates means "not set", so a site lying exactly at 0,0 counts as
        /// unset.
        /// </summary>
        public bool IsLocationSet =>
            Jobsite is not null &&
                    (Jobsite.Latitude != decimal.Zero || Jobsite.Longitude != decimal.Zero);

        public JobsiteDetailViewModel(Data.AppData appData): base(appData)
        {
            VerifyJobsiteCommand = new Command(async () => await VerifyJobsite());
            UnverifyJobsiteCommand = new Command(async () => await UnverifyJobsite());
            // The command parameter is ignored; both actions work on the current Jobsite.
            MapJobsiteCommand = new Command(async (item) => { await MapJobsite(); });
            CopyJobsiteCommand = new Command(async (item) => { await CopyJobsite(); });
        }

        public async Task VerifyJobsite()
        {
            // Verify and unverify share IsBusy, so neither starts while the other is running.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            try
            {
                await RSRApp.Instance.DialogService.ShowVerifyJobsiteDialog(appData, Jobsite);
            }
            catch
            {
                await DisplayError();
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task UnverifyJobsite()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            try
            {
                bool yes = await RSRApp.Instance.DialogService.ShowConfirmationDialogAsync(appData, AppResources.JobsiteUnverify_Title,
                    AppResources.JobsiteUnverify_Message, AppResources.Yes, AppResources.No);

                if (yes)
                {
                    // Hides any dialog still held from an earlier call before replacing the
                    // reference, so it cannot stay on screen.
                    loadingDialog?.Hide();
                    loadingDialog = await RSRApp.Instance.DialogService.ShowLoadingDialog(AppResources.Updating);
                    // Keeps the current coordinates and passes NotVerified to unverify the site.
                    await appData.JobsiteTable.UpdateCoordsAsync(Jobsite, Jobsite.Latitude, Jobsite.Longitude, (int)VerifyStatus.NotVerified);
                }
            }
            catch (NoNetworkConnectionException)
            {
                await DisplayError(AppResources.NoNetworkErrorMessage, AppResources.Error);
                return;
            }
            catch (System.Exception e)
            {
                // The message is logged to the console as well as shown to the user.
                System.Console.WriteLine(e?.Message);
                await DisplayError(e.Message);
                return;
            }
            finally
            {
                loadingDialog?.Hide();
                IsBusy = false;
            }
        }

        public async Task MapJobsite()
        {
            try
            {
                // Location takes doubles, so the stored decimal coordinates are converted here.
                var location = new Location((double)Jobsite.Latitude, (double)Jobsite.Longitude);
                await Map.OpenAsync(location);
            }
            catch
            {
                await DisplayError();
            }
        }

        public async Task CopyJobsite()
        {
            // The summary lists the name, a street line with city and state (state only when
            // present, postal code never), then parcel number, XStreet and BldgLot when not blank.
            var jobsiteInfo = new List<string>() { Jobsite.JobsiteName };

            if (Jobsite.State.IsNullOrWhitespace())
            {
                jobsiteInfo.Add(Jobsite.Location + ", " + Jobsite.City);
            }
            else
            {
                jobsiteInfo.Add(Jobsite.Location + ", " + Jobsite.City + ", " + Jobsite.State);
            }

            if (!Jobsite.ParcelNumber.IsNullOrWhitespace())
            {
                jobsiteInfo.Add(Jobsite.ParcelNumber);
            }
            
            if(!Jobsite.XStreet.IsNullOrWhitespace())
            {
                jobsiteInfo.Add(Jobsite.XStreet);
            }

            if (!Jobsite.BldgLot.IsNullOrWhitespace())
            {
                jobsiteInfo.Add(Jobsite.BldgLot);
            }

            if (Jobsite.Latitude != decimal.Zero || Jobsite.Longitude != decimal.Zero)
            {
                // Formats each coordinate to four decimals, so a latitude of 12.345678 appears as
                // 12.3457.
                jobsiteInfo.Add("(" + Jobsite.Latitude.ToString("F4") + ", " + Jobsite.Longitude.ToString("F4") + ")");
            }

            string jobsiteInfoText = string.Join(System.Environment.NewLine, jobsiteInfo);

            // The same text is copied to the clipboard and then offered to the share sheet.
            await Clipboard.SetTextAsync(jobsiteInfoText);

            var request = new ShareTextRequest
            {
                Text = jobsiteInfoText,
                Title = "Share Text"
            };

            await Share.RequestAsync(request);
        }
	}
}
