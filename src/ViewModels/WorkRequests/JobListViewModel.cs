/*
 * Backs a job-list screen with four lists: active, upcoming, completed and pending work requests,
 * all built from locally stored data. LoadJobs either starts a remote job sync or marks the model
 * busy and schedules LoadJobsInternal. LoadJobsInternal reads the local tables on a background
 * thread, then swaps the collections and raises change notifications on the main thread. IsBusy,
 * the shared loadingDialog and forceHideNoMessage link these methods: whichever path finishes last
 * clears the busy state and hides the dialog. Deleting a pending request goes through
 * DeletePendingJobTappedFunction, which each PendingRequestViewModel receives when it is built.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.Data;
using RapidServiceRequest.Models;
using RapidServiceRequest.Resx;
using RapidServiceRequest.Views.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace RapidServiceRequest.ViewModels.WorkRequests
{
    public class JobListViewModel : BaseViewModel
    {
        #region Fields

        private bool isRefreshingActive;
        private bool isRefreshingUpcoming;
        private bool isRefreshingCompleted;
        private bool isRefreshingPending;
        /// <summary>
        /// Shared by LoadJobs, TryDeletePendingJob and LoadJobsInternal. Any of them may hide the
        /// dialog that another one showed.
        /// </summary>
        private LoadingDialogView loadingDialog;
        /// <summary>
        /// Starts true so the "no jobs" messages stay hidden until the first load has filled the
        /// lists. LoadJobs sets it back to true while a reload runs.
        /// </summary>
        private bool forceHideNoMessage = true;

        #endregion

        #region Constructor

        public JobListViewModel(AppData appData) : base(appData)
        {

            // Returns true for any PendingRequestViewModel, even when the delete is skipped or
            // cancelled. It returns false for any other argument.
            DeletePendingJobTappedFunction = async (arg) =>
            {
                if (arg is PendingRequestViewModel prvm)
                {
                    await TryDeletePendingJob(arg as PendingRequestViewModel);
                    return true;
                }
                return false;
            };

            // Runs a remote sync only. The lists change only when LoadJobs(false) later runs
            // LoadJobsInternal.
            RefreshCommand = new Command(async () => { await RefreshRemote(); });
        }

        #endregion


        #region Properties

        public RangeEnabledObservableCollection<JobViewModel> ActiveJobs { get; private set; } = new RangeEnabledObservableCollection<JobViewModel>();
        
        public RangeEnabledObservableCollection<JobViewModel> UpcomingJobs { get; private set; } = new RangeEnabledObservableCollection<JobViewModel>();
        
        public RangeEnabledObservableCollection<JobViewModel> CompletedJobs { get; private set; } = new RangeEnabledObservableCollection<JobViewModel>();
        
        public RangeEnabledObservableCollection<PendingRequestViewModel> PendingJobs { get; private set; } = new RangeEnabledObservableCollection<PendingRequestViewModel>();
                
        /// <summary>
        /// Each Display flag is true only when the list is empty and a completed load has cleared
        /// forceHideNoMessage.
        /// </summary>
        public bool DisplayNoActive => !forceHideNoMessage && !HasActive;

        public bool DisplayNoUpcoming => !forceHideNoMessage && !HasUpcoming;

        public bool DisplayNoCompleted => !forceHideNoMessage && !HasCompleted;

        public bool DisplayNoPending => !forceHideNoMessage && !HasPending;

        /// <summary>
        /// Counts the service client table again each time this is read.
        /// </summary>
        public bool HasServiceClients => appData.ServiceClientTable.Count() > 0;

        public bool HasActive => ActiveJobs.Count > 0;

        public bool HasUpcoming => UpcomingJobs.Count > 0;

        public bool HasCompleted => CompletedJobs.Count > 0;

        public bool HasPending => PendingJobs.Count > 0;

        public int ActiveCount => ActiveJobs.Count;

        public int UpcomingCount => UpcomingJobs.Count;

        public int CompletedCount => CompletedJobs.Count;

        public int PendingCount => PendingJobs.Count;

        public Func<object, Task<bool>> DeletePendingJobTappedFunction { get; }

        public ICommand RefreshCommand { get; }

        public bool IsRefreshingActive
        {
            get => isRefreshingActive;

            set => this.SetProperty(ref isRefreshingActive, value);
        }

        public bool IsRefreshingUpcoming
        {
            get => isRefreshingUpcoming;

            set => this.SetProperty(ref isRefreshingUpcoming, value);
        }

        public bool IsRefreshingCompleted
        {
            get => isRefreshingCompleted;

            set => this.SetProperty(ref isRefreshingCompleted, value);
        }

        public bool IsRefreshingPending
        {
            get => isRefreshingPending;

            set => this.SetProperty(ref isRefreshingPending, value);
        }

        /// <summary>
        /// Computed from the four refresh flags each time it is read.
        /// </summary>
        public bool IsRefreshing => IsRefreshingActive || IsRefreshingUpcoming || IsRefreshingCompleted || IsRefreshingPending;


        #endregion

        #region Methods

        /// <summary>
        /// With refreshLocalState true, it shows a loading dialog and starts a remote sync. It then
        /// returns without reading local data, so the dialog stays up until a later load or delete
        /// hides it. With false, it reloads the lists from local storage.
        /// </summary>
        public async Task LoadJobs(bool refreshLocalState)
        {
            if (IsBusy)
                return;

            if (refreshLocalState)
            {
                // Hides any dialog still open, so a second call does not leave the first dialog
                // behind.
                this.loadingDialog?.Hide();
                this.loadingDialog = await RSRApp.Instance.DialogService.ShowLoadingDialog(AppResources.Loading);
                
                await RefreshRemote();

                return;
            }
            
            // Hides the empty-list messages and sets busy before the background read. IsBusy is
            // cleared only in LoadJobsInternal's finally block, so other calls are ignored until
            // then.
            this.forceHideNoMessage = true;
            this.IsBusy = true;

            OnPropertyChanged(nameof(DisplayNoActive));
            OnPropertyChanged(nameof(DisplayNoUpcoming));
            OnPropertyChanged(nameof(DisplayNoCompleted));
            OnPropertyChanged(nameof(DisplayNoPending));

            OnPropertyChanged(nameof(HasActive));
            OnPropertyChanged(nameof(HasUpcoming));
            OnPropertyChanged(nameof(HasCompleted));
            OnPropertyChanged(nameof(HasPending));

            // Runs the local read off the UI thread after a delay of 300. LoadJobsInternal sends
            // its results back to the main thread itself.
            DispatcherHelper.PostOnBackgroundThreadAfter(300, () => { LoadJobsInternal(); });
        }

        /// <summary>
        /// Does nothing while a load or delete is running. The catch shows an error for any
        /// exception thrown by the sync call.
        /// </summary>
        public async Task RefreshRemote()
        {
            if (IsBusy)
                return;

            try
            {
                RSRApp.Instance.SynchronizationProcessor.TrySyncUserData(false, new[] { ManualSyncType.Jobs });
            }
            catch (Exception e)
            {
                Console.WriteLine(e?.Message);
                await DisplayError();
            }
        }

        /// <summary>
        /// Leaves silently when busy, when the item cannot be deleted, or when its record is not a
        /// WorkRequestSync. Only WorkRequestSync records can be removed from local storage.
        /// </summary>
        private async Task TryDeletePendingJob(PendingRequestViewModel job)
        {
            if (IsBusy)
                return;

            if (!job.CanDelete)
                return;

            if(!(job.OriginalRecord is WorkRequestSync wrs))
                return;

            // Keeps the swipe row open while the confirmation dialog is shown. The row closes once
            // the user answers, whatever the answer.
            job.SwipeBehaviour = SwipeBehaviorOnInvoked.RemainOpen;

            IsBusy = true;

            try
            {
                var result = await RSRApp.Instance.DialogService.ShowConfirmationDialogAsync(appData, AppResources.DeletePendingRequestConfirmationTitle, AppResources.DeletePendingRequestConfirmationMessage);
                
                job.SwipeBehaviour = SwipeBehaviorOnInvoked.Close;

                if (result)
                {
                    this.loadingDialog = await RSRApp.Instance.DialogService.ShowLoadingDialog(AppResources.Deleting);

                    // The list is updated only when exactly one local row was deleted. With any
                    // other count, the item stays on screen.
                    if (appData.WorkRequestSyncTable.DeleteItemLocal(wrs) == 1)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Builds a copy without the job and replaces the whole collection in
                            // one step, rather than removing the item from the bound collection
                            // directly.
                            var array = new RangeEnabledObservableCollection<PendingRequestViewModel>(PendingJobs);
                            array.Remove(job);

                            PendingJobs.Replace(array);

                            OnPropertyChanged(nameof(DisplayNoPending));
                            OnPropertyChanged(nameof(HasPending));
                            OnPropertyChanged(nameof(PendingCount));
                        });
                    }
                }
            }
            catch
            {
                await DisplayError();
            }
            finally
            {
                // Runs after a cancel, an error or a success, so the model is never left busy and
                // the "Deleting" dialog is hidden.
                this.IsBusy = false;
                loadingDialog?.Hide();
            }
        }

        /// <summary>
        /// Runs on the background thread started by LoadJobs. Only the main-thread block at the end
        /// touches the bound collections.
        /// </summary>
        private void LoadJobsInternal()
        {
            List<Job> jobs = appData.JobTable.GetAllLocal();

            // These three queries are deferred: they are not run here, but when they are consumed
            // inside the main-thread block. Active and completed jobs sort newest date first.
            // Within a date, jobs without a time (key 0) come before timed ones (key 1), then
            // timed jobs are sorted by latest time first. For two active jobs on the same date,
            // one untimed and one at 09:00, the untimed job is listed first.
            var activeJobs = jobs.Where(p => p.RequestStatus == "Active")
                                 .Select(JobViewModel.Create)
                                 .OrderByDescending(r => r.Job.JobDateClient)
                                 .ThenBy(r => r.Job.JobTimeUtc.HasValue ? 1 : 0)
                                 .ThenByDescending(r => r.Job.JobTimeUtc);
            
            // Upcoming jobs use the opposite date and time order: earliest date first, untimed
            // jobs first, then earliest time first.
            var upcomingJobs = jobs.Where(p => p.RequestStatus == "Upcoming")
                                   .Select(JobViewModel.Create)
                                   .OrderBy(r => r.Job.JobDateClient)
                                   .ThenBy(r => r.Job.JobTimeUtc.HasValue ? 1 : 0)
                                   .ThenBy(r => r.Job.JobTimeUtc);
            
            var completedJobs = jobs.Where(p => p.RequestStatus == "Completed")
                                    .Select(JobViewModel.Create)
                                    .OrderByDescending(r => r.Job.JobDateClient)
                                    .ThenBy(r => r.Job.JobTimeUtc.HasValue ? 1 : 0)
                                    .ThenByDescending(r => r.Job.JobTimeUtc);

            // Jobs in "Pending" status are listed with the pending requests, not in a separate
            // list.
            var workRequestJobs = jobs.Where(p => p.RequestStatus == "Pending").ToList();

            var serviceClients = appData.ServiceClientTable.GetAllLocal();

            // Draft and Error sync records are paired with their service client by both client
            // and contractor ID; ServiceClient is null when no match exists.
            var pendingJobs  = appData.WorkRequestSyncTable
                                       .GetAllInStatus(WorkRequestSyncStatus.Draft)
                                       .Select(p => new { Request = p, ServiceClient = serviceClients.FirstOrDefault(t => t.ServiceClientID == p.LocalServiceClientID && 
                                                                                                                         t.ContractorID == p.LocalServiceClientContractorID) })
                                       .Select(p => new PendingRequestViewModel(DeletePendingJobTappedFunction, p.Request, p.ServiceClient))
                                       .ToList();

            // Send-error records are matched to service clients the same way as drafts.
            var pendingErrorJobs = appData.WorkRequestSyncTable
                                           .GetAllInStatus(WorkRequestSyncStatus.SendError)
                                           .Select(p => new { Request = p, ServiceClient = serviceClients.FirstOrDefault(t => t.ServiceClientID == p.LocalServiceClientID &&
                                                                                                                              t.ContractorID == p.LocalServiceClientContractorID) })
                                           .Select(p => new PendingRequestViewModel(DeletePendingJobTappedFunction, p.Request, p.ServiceClient))
                                           .ToList();

            // Pending-status jobs are built without a service client.
            var pendingWorkRequestJobs = workRequestJobs.Select(p => new { Request = p })
                                                        .Select(p => new PendingRequestViewModel(DeletePendingJobTappedFunction, p.Request))
                                                        .ToList();

            // Union drops items its equality treats as duplicates. Unsent requests come first
            // (false sorts before true), then requests by JobDate. Within a date, those without a
            // local time come first, then by local time.
            var pendingRequests = pendingJobs.Union(pendingErrorJobs).Union(pendingWorkRequestJobs)
                                             .OrderBy(p => p.IsJobSent)
                                             .ThenBy(p => p.JobDate)
                                             .ThenBy(p => p.JobDateTimeLocal.HasValue ? 1 : 0)
                                             .ThenBy(p => p.JobDateTimeLocal)
                                             .ToList();
            
            // Collections bound to the UI are changed only on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    ActiveJobs.Replace(activeJobs);
                    UpcomingJobs.Replace(upcomingJobs);
                    CompletedJobs.Replace(completedJobs);
                    PendingJobs.Replace(pendingRequests);

                    // Cleared only after the lists are filled, so empty messages appear only for
                    // lists that are truly empty.
                    forceHideNoMessage = false;

                    OnPropertyChanged(nameof(ActiveCount));
                    OnPropertyChanged(nameof(UpcomingCount));
                    OnPropertyChanged(nameof(CompletedCount));
                    OnPropertyChanged(nameof(PendingCount));

                    OnPropertyChanged(nameof(DisplayNoActive));
                    OnPropertyChanged(nameof(DisplayNoUpcoming));
                    OnPropertyChanged(nameof(DisplayNoCompleted));
                    OnPropertyChanged(nameof(DisplayNoPending));

                    OnPropertyChanged(nameof(HasActive));
                    OnPropertyChanged(nameof(HasUpcoming));
                    OnPropertyChanged(nameof(HasCompleted));
                    OnPropertyChanged(nameof(HasPending));

                }
                catch (Exception)
                {
                    await DisplayError();
                }
                finally
                {
                    // Runs even if an update fails. It closes the dialog opened by LoadJobs and
                    // clears busy and every refresh flag, which ends any pull-to-refresh spinner.
                    this.loadingDialog?.Hide();
                    this.IsBusy = false;
                    IsRefreshingActive = false;
                    IsRefreshingUpcoming = false;
                    IsRefreshingCompleted = false;
                    IsRefreshingPending = false;
                }
            });
        }
        #endregion
    }
}
