/*
 * Shows jobs that await confirmation and fall on today or later, and lets the user confirm them.
 * LoadAwaitingJobs filters the local job table against the local service client table. ConfirmJob
 * asks the user, writes the Confirmed status both locally and remotely, then removes the item from
 * the list. Both methods use the base IsBusy flag as a reentry guard. Viewing a job is handled by
 * the command passed in from the owner.
 */
namespace RapidServiceRequest.ViewModels.Home
{
    #region Using Directives

    using RapidServiceRequest.Common;
    using RapidServiceRequest.Data;
    using RapidServiceRequest.Models;
    using RapidServiceRequest.Resx;
    using RapidServiceRequest.Services;
    using RapidServiceRequest.ViewModels.WorkRequests;
    using RapidServiceRequest.Views.Controls;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;

    #endregion

    public class PendingConfirmationViewModel : BaseViewModel
    {
        #region Properties

        public ICommand RefreshCommand { get; set; }

        public ICommand ViewJobCommand { get; set; }

        public bool IsRefreshing => false;

        /// <summary>
        /// Bound list that LoadAwaitingJobs replaces whole and ConfirmJob shrinks one item at a
        /// time.
        /// </summary>
        public RangeEnabledObservableCollection<JobViewModel> PendingConfirmationJobs { get; private set; } = new RangeEnabledObservableCollection<JobViewModel>();

        #endregion

        #region Constructor

        public PendingConfirmationViewModel(AppData appData, ICommand viewJobCommand)
            : base(appData)
        {
            this.RefreshCommand = new Command(() => RefreshJobs());
            this.ViewJobCommand = viewJobCommand;
        }

        #endregion

        #region Methods

        public async Task LoadAwaitingJobs()
        {
            // Returns without loading while another operation holds IsBusy.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                var jobs = appData.JobTable.GetAllLocal();
                var serviceClients = appData.ServiceClientTable.GetAllLocal();

                // A job is kept when it awaits confirmation, its client time is at or after local
                // midnight today, and either it has no job person or some service client links
                // that person to the same contractor and client. Example: a job with JobPersonID
                // 7, ContractorID 2 and ClientID 4 is kept only if a service client has
                // ClientPersonID 7, ContractorID 2 and ServiceClientID 4.
                var requests = jobs.Where(j => j.StatusIsAwaitingConfirmation && j.JobTimeClient >= DateTime.Today &&
                    (!j.JobPersonID.HasValue || serviceClients.Any(s => s.ClientPersonID == j.JobPersonID && s.ContractorID == j.ContractorID && s.ServiceClientID == j.ClientID)))
                    .OrderBy(r => r.JobTimeClient).Select(p => new JobViewModel(p));

                // The query is lazy and is enumerated here, so filter errors surface inside this
                // try.
                PendingConfirmationJobs.Replace(requests);
                OnPropertyChanged(nameof(PendingConfirmationJobs));
            }
            catch (Exception ex)
            {
                // Only the message is written to the console before the generic error is shown.
                System.Console.WriteLine(ex?.Message);
                await DisplayError();
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void RefreshJobs()
        {
        }

        public async Task<bool> ConfirmJob(JobViewModel item)
        {
            // Returns false without any dialog when busy or when the job no longer awaits
            // confirmation.
            if (IsBusy || !item.Job.StatusIsAwaitingConfirmation)
                return false;

            // A declined confirmation returns false before IsBusy is set, so nothing has to be
            // undone.
            if (!await RSRApp.Instance.DialogService.ShowJobConfirmationDialogAsync(appData, item.Job.JobDateLocalString, item.Job.JobTimeLocalString))
                return false;

            IsBusy = true;
            // The loading dialog is hidden in finally whatever the outcome.
            LoadingDialogView loadingDialog = await RSRApp.Instance.DialogService.ShowLoadingDialog(AppResources.Updating);

            bool success = false;

            try
            {
                // The list entry is removed only after the status update returns. If the update
                // throws, the item stays and success stays false.
                await appData.JobTable.UpdateStatusLocalAndRemote(item.Job, (int)Views.Home.JobStatus.Confirmed, "Confirmed");
                PendingConfirmationJobs.Remove(item);
                OnPropertyChanged(nameof(PendingConfirmationJobs));
                success = true;
            }
            catch (NoNetworkConnectionException)
            {
                // A missing network gets its own message instead of the generic error.
                await DisplayError(AppResources.NoNetworkErrorMessage, AppResources.Error);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex?.Message);
                await DisplayError();
            }
            finally
            {
                IsBusy = false;
                loadingDialog.Hide();
            }

            return success;
        }
        #endregion
    }
}
