/*
 * Lists the job sites stored locally and offers delete, map and remote sync actions on them.
 * Loading, syncing and deleting share the base IsBusy flag, so only one of them runs at a time,
 * while opening the map has no such guard. Deleting asks for confirmation, calls the job site
 * table's DeleteAsync, and removes the entry from the list on the main thread only when the result
 * carries no error. The add command is supplied by the owner.
 */
namespace RapidServiceRequest.ViewModels.Jobsites
{
    #region Using Directives

    using RapidServiceRequest.Common;
    using RapidServiceRequest.Data;
    using RapidServiceRequest.Models;
    using RapidServiceRequest.Resx;
    using RapidServiceRequest.Services;
    using RapidServiceRequest.Views.Controls;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    #endregion

    public class JobsitesViewModel : BaseViewModel
    {
        #region Properties

        /// <summary>
        /// LoadJobsites fills this bound list in one Replace call, and DeleteJobsite removes single
        /// entries from it.
        /// </summary>
        public RangeEnabledObservableCollectionWithID<Jobsite> JobsitesCollection { get; private set; } = new RangeEnabledObservableCollectionWithID<Jobsite>();

        public Command AddJobsiteCommand { get; set; }

        public Command DeleteJobsiteCommand { get; set; }

        public Command MapJobsiteCommand { get; set; }

        /// <summary>
        /// Computed from the count, so load and delete raise its change notice after changing the
        /// list.
        /// </summary>
        public bool ShowNoJobsites => JobsitesCollection.Count <= 0;

        #endregion

        #region Constructors

        public JobsitesViewModel(AppData appData, Command addCommand)
            : base(appData)
        {
            this.AddJobsiteCommand = addCommand;
            // Both item commands cast their parameter to Jobsite, so bound items must be Jobsite
            // objects.
            this.DeleteJobsiteCommand = new Command(async (item) => await DeleteJobsite((Jobsite)item));
            this.MapJobsiteCommand = new Command(async (item) => await MapJobsite((Jobsite)item));
        }

        #endregion

        #region Methods

        public async Task LoadJobsites()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // Reads only the local table. RefreshRemote is the path that asks for remote data.
                var jobsites = this.appData.JobsiteTable.GetAllLocal();
                this.JobsitesCollection.Replace(jobsites);
                this.OnPropertyChanged(nameof(ShowNoJobsites));
            }
            catch (Exception)
            {
                await DisplayError();
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task RefreshRemote()
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                // Requests a user data sync limited to job sites. The call is not awaited here, so
                // IsBusy covers only the call itself.
                RSRApp.Instance.SynchronizationProcessor.TrySyncUserData(false, ManualSyncType.Jobsites);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex?.Message);
                await DisplayError();
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task DeleteJobsite(Jobsite jobsiteToDelete)
        {
            // Declared before the busy check so finally can test it. It stays null when the user
            // cancels, and then nothing is hidden.
            LoadingDialogView loadingDialog = null;

            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                bool isConfirmed = await RSRApp.Instance.DialogService.ShowConfirmationDialogAsync(
                    this.appData, 
                    AppResources.JobsiteDelete_VerifyTitle,
                    AppResources.JobsiteDelete_VerifyMessage);

                // Only after confirmation is the loading dialog shown and the delete attempted.
                if (isConfirmed)
                {
                    loadingDialog = await RSRApp.Instance.DialogService.ShowLoadingDialog(AppResources.Deleting);
                    // A failed delete is signalled by the result's IsError flag, not by an
                    // exception. On failure the list is left as it was and no message is shown.
                    var result = await this.appData.JobsiteTable.DeleteAsync(jobsiteToDelete);
                    if (!result.IsError)
                    {
                        // The bound collection and its empty flag are changed on the main thread.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            JobsitesCollection.Remove(jobsiteToDelete);
                            this.OnPropertyChanged(nameof(ShowNoJobsites));
                        });
                    }
                }
            }
            catch (Exception)
            {
                await DisplayError();
            }
            finally
            {
                IsBusy = false;
                if (loadingDialog != null)
                    loadingDialog.Hide();
            }
        }

        private async Task MapJobsite(Jobsite jobsiteToMap)
        {
            try
            {
                // Coordinates of exactly 0 on both axes count as missing, so nothing opens. One
                // nonzero axis is enough to open the map.
                if (jobsiteToMap.Latitude != 0 || jobsiteToMap.Longitude != 0)
                {
                    // The decimal coordinates are converted to double for the platform map
                    // location.
                    await Xamarin.Essentials.Map.OpenAsync(new Location((double)jobsiteToMap.Latitude, (double)jobsiteToMap.Longitude));
                }
            }
            catch (Exception)
            {
                await this.DisplayError();
            }
        }

        #endregion
    }
}
