/*
 * Lists the locally stored jobs that have a location verification request, and lets the user
 * verify each one through a dialog. LoadVerifyLocationJobs and TryVerifyJobLocation share the base
 * IsBusy flag, so while one runs the other returns at once. Both fill the list through ReloadJobs.
 * After a successful verification, the job site is marked verified in the local job table and the
 * list is rebuilt from the updated local rows. The item tap command comes from the owner and is
 * only exposed here.
 */
namespace RapidServiceRequest.ViewModels.Home
{
    #region Using Directives

    using RapidServiceRequest.Common;
    using RapidServiceRequest.Data;
    using RapidServiceRequest.Models;
    using RapidServiceRequest.Services;
    using RapidServiceRequest.ViewModels.WorkRequests;
    using RapidServiceRequest.Views.Controls;
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;

    #endregion

    public class JobVerifyLocationRequestsViewModel : BaseViewModel
    {
        #region Properties

        /// <summary>
        /// The bound list. ReloadJobs swaps its whole content in one Replace call instead of
        /// changing it item by item.
        /// </summary>
        public RangeEnabledObservableCollection<JobViewModel> VerifyLocationJobs { get; private set; } = new RangeEnabledObservableCollection<JobViewModel>();

        public ICommand VerifyJobLocationCommand { get; set; }

        public ICommand ItemTapCommand { get; set; }

        /// <summary>
        /// Computed from the list count, so ReloadJobs raises its change notice itself after each
        /// replace.
        /// </summary>
        public bool IsDisplayNoRequestsMessage => this.VerifyLocationJobs.Count <= 0;

        #endregion

        #region Constructors

        public JobVerifyLocationRequestsViewModel(AppData appData, ICommand itemTapCommand)
            : base(appData)
        {
            // The command parameter is cast to JobViewModel, so the bound item must be one. The
            // bool result of TryVerifyJobLocation is dropped here.
            this.VerifyJobLocationCommand = new Command(async (item) => await TryVerifyJobLocation((JobViewModel)item));
            this.ItemTapCommand = itemTapCommand;
        }

        #endregion

        #region Methods

        public async Task LoadVerifyLocationJobs()
        {
            // Reentry guard shared with TryVerifyJobLocation through the base IsBusy flag.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                ReloadJobs();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
                // The exception goes to debug output, and the user sees the generic error.
                await DisplayError();
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void ReloadJobs()
        {
            // Keeps jobs that have a verify request and are neither completed nor back at base,
            // wraps them as view models and orders them by UTC job time, earliest first. The query
            // is lazy and runs when Replace enumerates it.
            var jobs = this.appData.JobTable.GetAllLocal()
                .Where(r => r.IsVerifyRequested && !r.RequestIsCompleted && !r.StatusIsBackAtBase)
                .Select(r => JobViewModel.Create(r))
                .OrderBy(r => r.Job.JobTimeUtc);
            this.VerifyLocationJobs.Replace(jobs);
            this.OnPropertyChanged(nameof(IsDisplayNoRequestsMessage));
            this.OnPropertyChanged(nameof(VerifyLocationJobs));
        }

        public async Task<bool> TryVerifyJobLocation(JobViewModel jobViewModel)
        {
            if (IsBusy)
                return false;

            IsBusy = true;
            bool isSuccess = false;

            try
            {
                var job = jobViewModel.Job;
                // The dialog works on a Jobsite, so one is built from the job's own address and
                // coordinates.
                var jobsite = new Jobsite
                {
                    JobsiteID = job.JobsiteID,
                    Location = job.Location,
                    City = job.City,
                    State = job.State,
                    PostalCode = job.PostalCode,
                    Latitude = job.Latitude,
                    Longitude = job.Longitude
                };
                // The dialog's bool result becomes the method's result unless an exception is
                // caught afterwards.
                isSuccess = await RSRApp.Instance.DialogService.ShowVerifyJobsiteDialog(
                    this.appData, 
                    jobsite,
                    job.ClientID,
                    job.ContactPersonID,
                    job.RequestSiteID);
                // The local row is updated and the list reloaded only when the dialog reports
                // success.
                if (isSuccess)
                {
                    // Mark the job site as verified
                    appData.JobTable.UpdateLocalJobLocationToVerified(job.ClientID, job.JobsiteID);
                    ReloadJobs();
                }
            }
            catch (Exception)
            {
                // The error is shown, and the method returns whatever isSuccess held when the
                // throw happened.
                await DisplayError();
            }
            finally
            {
                // Cleared on every path so later loads and verifications are not blocked.
                IsBusy = false;
            }

            return isSuccess;
        }

        #endregion
    }
}
