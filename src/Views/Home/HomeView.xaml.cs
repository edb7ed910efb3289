/*
 * Drives the home screen, which holds three expandable panels (status changes, jobsite
 * verification requests and pending job confirmations) and a work request count view. Each showing
 * starts a jobs sync and subscribes to sync-state messages. It then either expands and scrolls to
 * the panel named by the showing command, or reloads panel data directly. When a sync completes,
 * the panel data is reloaded; a network error shows a toast instead. OnHide drops the
 * subscription, so each OnShown must be matched by an OnHide to avoid stacking subscriptions.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RapidServiceRequest.Common;
using RapidServiceRequest.Resx;
using RapidServiceRequest.Views.Controls;
using RapidServiceRequest.ViewModels;

namespace RapidServiceRequest.Views.Home
{
    public partial class HomeView : RSRScreenContentView, ILongPressEnabled
    {
        private readonly HomeViewModel viewModel;
        /// <summary>
        /// Set in the constructor and cleared at the end of every OnShown, so the first showing
        /// reloads panel data even when the sender is MainContentView.
        /// </summary>
        private bool forceLoad;

        public HomeView()
        {
            forceLoad = true;
            InitializeComponent();
            // The two commands take a panel key string: the first toggles one expander, and the
            // second sets all three expanders from the state of the named one.
            BindingContext = viewModel = new HomeViewModel(
                RSRApp.Instance.Data,
                new Command<string>((item) => { ExpandCollapse(item); }),
                new Command<string>((item) => { ExpandCollapseAll(item); }));
        }

        public override string HeaderIcon => "";
        public override string HeaderLabel => AppResources.RapidServiceRequest;
        public bool IsLongPressEnabled { get { return true; } }

        public override async void OnShown(object sender, UICommand arg)
        {
            base.OnShown(sender, arg);
            SetHeaderFlags(UIHeaderFlags.BackNone, UIHeaderFlags.ActionProfile);

            // Starts a jobs sync; its outcome arrives through userDataSyncCallback, which is
            // subscribed on the next line.
            RSRApp.Instance.SynchronizationProcessor.TrySyncUserData(true, ManualSyncType.Jobs);

            RSRMessagingCenter.UserDataSyncing.AddObservableSubscriber(this, userDataSyncCallback);

            if (arg is ShowHomeViewCommand command && command.ShowAction.HasValue)
            {
                // The spinner is not cleared on this path; the sync callback clears it when the
                // sync completes or hits a network error.
                viewModel.IsRefreshing = true;

                var action = command.ShowAction.Value;
                // Clearing ShowAction makes the requested panel open only once, so a later showing
                // with the same command object takes the reload path instead.
                command.ShowAction = null;
                switch (action)
                {
                    case ShowHomeViewCommand.OnShowAction.ShowStatusChanges:
                        expanderItemStatusChangeNotifications.IsExpanded = true;
                        await MainScrollView.ScrollToAsync(expanderItemStatusChangeNotifications, ScrollToPosition.Start, false);
                        break;
                    case ShowHomeViewCommand.OnShowAction.ShowJobsiteVerificationRequests:
                        expanderItemVerifyJobLocationRequests.IsExpanded = true;
                        await MainScrollView.ScrollToAsync(expanderItemVerifyJobLocationRequests, ScrollToPosition.Start, false);
                        break;
                    case ShowHomeViewCommand.OnShowAction.ShowJobConfirmationRequests:
                        expanderItemPendingJobConfirmationRequests.IsExpanded = true;
                        await MainScrollView.ScrollToAsync(expanderItemPendingJobConfirmationRequests, ScrollToPosition.Start, false);
                        break;
                }
            }
            else if (!(sender is MainContentView) || forceLoad)
            {
                // Runs only when the view is shown from somewhere other than MainContentView, or
                // on the first showing. Returns from MainContentView rely on the sync callback to
                // refresh the panels.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await LoadPanelData();
                    viewModel.IsRefreshing = false;
                });
            }

            forceLoad = false;
        }
        public override void OnHide()
        {
            base.OnHide();
            // note: prevents this view from receiving user data sync messages when hidden
            RSRMessagingCenter.UserDataSyncing.RemoveObservableSubscriber(this);
        }

        private void ExpandCollapse(object item)
        {
            switch ((string)item)
            {
                case "pendingJobConfirmationRequests":
                    expanderItemPendingJobConfirmationRequests.IsExpanded = !expanderItemPendingJobConfirmationRequests.IsExpanded;
                    break;
                case "verifyJobLocationRequests":
                    expanderItemVerifyJobLocationRequests.IsExpanded = !expanderItemVerifyJobLocationRequests.IsExpanded;
                    break;
                case "statusChanges":
                    expanderItemStatusChangeNotifications.IsExpanded = !expanderItemStatusChangeNotifications.IsExpanded;
                    break;
            }
        }
        /// <summary>
        /// Every panel ends in the opposite of the named panel's state. For example, if item is
        /// "statusChanges" and that panel is open, all three collapse, including any that were
        /// already closed. An unknown key leaves isExpanded false, so all three expand.
        /// </summary>
        private void ExpandCollapseAll(object item)
        {
            var isExpanded = false;
            switch ((string)item)
            {
                case "pendingJobConfirmationRequests":
                    isExpanded = expanderItemPendingJobConfirmationRequests.IsExpanded;
                    break;
                case "verifyJobLocationRequests":
                    isExpanded = expanderItemVerifyJobLocationRequests.IsExpanded;
                    break;
                case "statusChanges":
                    isExpanded = expanderItemStatusChangeNotifications.IsExpanded;
                    break;
            }

            expanderItemStatusChangeNotifications.IsExpanded =
                expanderItemVerifyJobLocationRequests.IsExpanded =
                    expanderItemPendingJobConfirmationRequests.IsExpanded = !isExpanded;
        }
        /// <summary>
        /// Only RefreshNetworkError and Completed are acted on; other states are ignored. The work
        /// is posted to the main thread because it touches view state.
        /// </summary>
        private System.Action<object, UserDataSyncingState> userDataSyncCallback =>
            (object sender, UserDataSyncingState state) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (state == UserDataSyncingState.RefreshNetworkError)
                    {
                        viewModel.IsRefreshing = false;
                        await App.DialogService.ShowToastDialog(AppResources.NoNetworkErrorMessage);
                    }
                    else if (state == UserDataSyncingState.Completed)
                    {
                        await LoadPanelData();
                        viewModel.IsRefreshing = false;
                    }
                });
            };
        /// <summary>
        /// The loads run one after another in this order; the work request counts load
        /// synchronously between the awaited calls.
        /// </summary>
        public async Task LoadPanelData()
        {
            await viewStatusChange.LoadStatusChanges();
            workRequestsView.LoadWorkRequestCounts();
            await pendingConfirmationView.LoadAwaitingJobs();
            await jobVerifyLocationRequestsView.LoadVerifyLocationJobs();
        }
        /// <summary>
        /// The status change view is reset on every IsExpanded change, whether the panel opens or
        /// closes.
        /// </summary>
        private void expanderItemStatusChangeNotifications_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsExpanded")
                viewStatusChange.Reset();
        }
    }
}
