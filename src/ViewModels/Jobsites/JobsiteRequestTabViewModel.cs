/*
 * Builds the request list for one jobsite's tab, with pending requests first and then the
 * remaining jobs sorted by status and time. LoadJobs reads jobs either from the server or from the
 * local cache on a background task. It also reads locally stored unsent work requests, then
 * switches to the main thread to turn both into view models and fill Jobs. IsBusy is shared by
 * loading and deleting, so neither can start while the other runs. Deleting is reached through
 * DeletePendingJobTappedFunction and removes an unsent request from local storage and from the
 * list.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Models;
using RapidServiceRequest.Services;
using RapidServiceRequest.ViewModels.WorkRequests;
using RapidServiceRequest.Views.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RapidServiceRequest.ViewModels.Jobsites
{
    public class JobsiteRequestTabViewModel : BaseViewModel
    {
        #region -------------- Properties -------------
        private LoadingDialogView loadingDialog;

        /// <summary>
        /// Starts true so the empty-list message stays hidden until a load has actually produced
        /// results.
        /// </summary>
        private bool forceHideNoMessage = true;

        public RangeEnabledObservableCollection<object> Jobs { get; private set; } = new RangeEnabledObservableCollection<object>();

        private Jobsite jobsite;
        public Jobsite Jobsite
        {
            get { return jobsite; }
            set { SetProperty(ref jobsite, value); }
        }

        /// <summary>
        /// Jobs changing does not raise a change for this property, so every place that affects it
        /// calls OnPropertyChanged by hand.
        /// </summary>
        public bool DisplayNoRequests { 
            get { return !forceHideNoMessage && !(Jobs.Count > 0); }
        }

        /// <summary>
        /// Handed to every PendingRequestViewModel; returns false only when the argument is not a
        /// PendingRequestViewModel, and true even when the deletion is skipped or declined.
        /// </summary>
        public Func<object, Task<bool>> DeletePendingJobTappedFunction { get; }
        
        #region Refresh
        public ICommand RefreshCommand { get; }

        private bool isRefreshing;
        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set { SetProperty(ref isRefreshing, value); }
        }
        #endregion
        #endregion

        #region ---------------- Ctor ----------------
        public JobsiteRequestTabViewModel(Data.AppData appData) : base(appData)
        {
            DeletePendingJobTappedFunction = async (arg) =>
            {
                var pendingJob = arg as PendingRequestViewModel;
                if (pendingJob == null)
                    return false;

                await TryDeletePendingJob(pendingJob);
                return true;
            };

            // A pull-to-refresh always goes to the server, bypassing the cache freshness check.
            RefreshCommand = new Command(() => LoadJobs(isByRefreshing: true));
        }
        #endregion

        #region ------------ Public Methods ------------

        /// <summary>
        /// Jobsite must be set before calling, since its JobsiteID is read directly. A call made
        /// while IsBusy is true (a load or a delete in progress) is ignored.
        /// </summary>
        public void LoadJobs(bool isByRefreshing = false)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            var needsRemoteFetch = isByRefreshing || !appData.JobTable.IsCacheFresh(Jobsite.JobsiteID);
            // Closes any loading dialog still open from an earlier operation before this load may
            // open a new one.
            loadingDialog?.Hide();

            forceHideNoMessage = true;
            OnPropertyChanged(nameof(DisplayNoRequests));

            // The list is emptied immediately, while the empty message is forced hidden, so the
            // user sees no stale items and no false empty state while loading.
            Jobs.Clear();

            var dialogShown = Task.CompletedTask;
            // The loading dialog is shown only for a server fetch; a read from the local cache is
            // expected to be quick.
            if (needsRemoteFetch)
                dialogShown = MainThread.InvokeOnMainThreadAsync(async () => { loadingDialog = await RSRApp.Instance.DialogService.ShowLoadingDialog(Resx.AppResources.Loading); });

            Task.Run(async () =>
            {
                List<Job> clientJobs = null;
                List<WorkRequestSync> unsentJobs = null;
                var noConnection = false;

                try
                {
                    if (needsRemoteFetch)
                        clientJobs = await appData.JobTable.LoadRemoteForJobsite(Jobsite.JobsiteID);
                    else
                        clientJobs = appData.JobTable.GetAllLocalForJobsite(Jobsite.JobsiteID);

                    unsentJobs = appData.WorkRequestSyncTable.GetForJobsite(Jobsite.JobsiteID);
                }
                catch (NoNetworkConnectionException)
                {
                    noConnection = true;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e?.Message);
                }

                // Waits until the dialog is shown and loadingDialog is assigned; otherwise Hide
                // could run first and leave the dialog open.
                await dialogShown;

                if (noConnection is true)
                {
                    await DisplayError(Resx.AppResources.NoNetworkErrorMessage, Resx.AppResources.Error);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        loadingDialog?.Hide();
                        IsBusy = false;
                        IsRefreshing = false;
                    });
                }
                else
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            var serviceClients = appData.ServiceClientTable.GetAllLocal();

                            // Draft marks a request not yet sent and SendError one whose send
                            // failed; its service client is matched on both client ID and
                            // contractor ID, and may be null.
                            var pendingUnsentJobs = unsentJobs.Where(p => p.LocalStatus == WorkRequestSyncStatus.Draft)
                                .Select(p => new { p, serviceClient = serviceClients.FirstOrDefault(t => t.ServiceClientID == p.LocalServiceClientID && t.ContractorID == p.LocalServiceClientContractorID) })
                                .Select(p => new PendingRequestViewModel(DeletePendingJobTappedFunction, p.p, p.serviceClient))
                                .ToList();

                            var pendingErrorJobs = unsentJobs.Where(p => p.LocalStatus == WorkRequestSyncStatus.SendError)
                                .Select(p => new { p, serviceClient = serviceClients.FirstOrDefault(t => t.ServiceClientID == p.LocalServiceClientID && t.ContractorID == p.LocalServiceClientContractorID) })
                                .Select(p => new PendingRequestViewModel(DeletePendingJobTappedFunction, p.p, p.serviceClient))
                                .ToList();

                            // Server jobs still marked "Pending" are shown together with the local
                            // unsent requests, but without a service client.
                            var pendingJobs = clientJobs.Where(p => p.RequestStatus == "Pending")
                                .Select(p => new { p })
                                .Select(p => new PendingRequestViewModel(DeletePendingJobTappedFunction, p.p))
                                .ToList();

                            // JobDateLocalString and JobTimeLocalString are sorted as text, so the
                            // order follows string comparison of those values.
                            var pendingJobRequests = pendingUnsentJobs.Union(pendingErrorJobs).Union(pendingJobs).OrderBy(p => p.JobDateLocalString).ThenBy(p => p.JobTimeLocalString).ToList();
                            
                            // "Not Displayed" jobs are dropped. The rest are ranked Active (1),
                            // Upcoming (2), Completed (3), and any other status (100, so last).
                            var jobs = clientJobs.Where(p => p.RequestStatus != "Pending" && p.RequestStatus != "Not Displayed")
                                .OrderBy((p) =>
                                {
                                    switch (p.RequestStatus)
                                    {
                                        case "Active":
                                            return 1;
                                        case "Upcoming":
                                            return 2;
                                        case "Completed":
                                            return 3;
                                        default: 
                                            return 100;
                                    }
                                })
                                .ThenBy(p => p.RequestStatus == "Completed" ? (p.JobTimeUtc?.ToUnixTimeMilliseconds() * -1L) : p.JobTimeUtc?.ToUnixTimeMilliseconds())
                                .Select(JobViewModel.Create)
                                .ToList();

                            // Cleared only after the lists are built, so the empty message can
                            // appear only when the load succeeded with nothing to show.
                            forceHideNoMessage = false;
                            Jobs.AddRange(pendingJobRequests);
                            Jobs.AddRange(jobs);
                            OnPropertyChanged(nameof(DisplayNoRequests));
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e?.Message);
                            await DisplayError(e.Message);
                        }
                        finally
                        {
                            // Runs on success or failure, so the dialog is closed and later loads
                            // or refreshes are not blocked.
                            loadingDialog?.Hide();
                            IsBusy = false;
                            IsRefreshing = false;
                        }
                    });
            });
        }

        private async Task TryDeletePendingJob(PendingRequestViewModel job)
        {
            // Only records backed by a local WorkRequestSync can be deleted; server-side pending
            // jobs are left alone.
            if (IsBusy || !job.CanDelete || !(job.OriginalRecord is WorkRequestSync wrs))
                return;

            // Keeps the swipe item open while the confirmation dialog is up, then closes it once
            // the user answers.
            job.SwipeBehaviour = SwipeBehaviorOnInvoked.RemainOpen;
            // Setting IsBusy also blocks LoadJobs until the deletion finishes.
            IsBusy = true;

            try
            {
                var confirm = await RSRApp.Instance.DialogService.ShowConfirmationDialogAsync(appData, Resx.AppResources.DeletePendingRequestConfirmationTitle, Resx.AppResources.DeletePendingRequestConfirmationMessage);
                job.SwipeBehaviour = SwipeBehaviorOnInvoked.Close;

                if (confirm is true)
                {
                    loadingDialog = await RSRApp.Instance.DialogService.ShowLoadingDialog(Resx.AppResources.Deleting);

                    var result = appData.WorkRequestSyncTable.DeleteItemLocal(wrs);

                    // A result of 1 means one local row was removed; any other count leaves the
                    // list unchanged.
                    if (result == 1)
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Builds a copy without the item and swaps it in with Replace, instead
                            // of removing the item from Jobs directly.
                            var listJobs = new RangeEnabledObservableCollection<object>(Jobs);
                            listJobs.Remove(job);
                            Jobs.Replace(listJobs);
                        });
                }
            }
            catch
            {
                // Any failure in confirming or deleting shows a generic error with an empty
                // message.
                await DisplayError("");
            }
            finally
            {
                // Always releases the busy flag and closes the "Deleting" dialog, whether the user
                // confirmed or not.
                IsBusy = false;
                loadingDialog?.Hide();
            }
        }
        #endregion
    }
}
