/*
 * Shows a tabbed screen of jobs split into active, upcoming, completed and pending lists, all
 * bound to one JobListViewModel built from the app data. When shown, it selects the tab a
 * ShowJobListCommand asks for, loads the jobs and subscribes to user-data sync messages; hiding
 * drops that subscription. Sync results either stop every refresh indicator and show a
 * network-error toast, or reload the jobs. Item taps, the add button and the back-to-top controls
 * become navigation commands or scrolls. Each tab's list saves its scroll position as the tab
 * loses selection and restores it shortly after the tab regains it.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RapidServiceRequest.Common;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Models;
using RapidServiceRequest.ViewModels.WorkRequests;
using RapidServiceRequest.Views.Controls;
using Telerik.XamarinForms.Primitives;
using Telerik.XamarinForms.DataControls.ListView;

namespace RapidServiceRequest.Views.WorkRequests
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobListView : RSRScreenContentView
    {
        private readonly JobListViewModel viewModel;
        /// <summary>
        /// The swipe view most recently swiped, so that swiping a different one can close it; it
        /// stays set after that view is closed.
        /// </summary>
        private SwipeView lastOpenSwipeView;

        public override string HeaderIcon => "playlist_add_check";
        public override string HeaderLabel => Resx.AppResources.Requests;

        public JobListView()
        {
            InitializeComponent();
            // The pending list's item template is built in code from a PendingJobTemplate holding
            // this view as root and as its single parent value.
            var pendingTemplate = new PendingJobTemplate { root = this, parentValues = new object[] { this } };
            PendingListView.ItemTemplate = new DataTemplate(pendingTemplate.LoadDataTemplate);
            // Kept in a field as well as the binding context so the handlers below can read its
            // counts, collections and refresh flags.
            BindingContext = viewModel = new JobListViewModel(RSRApp.Instance.Data);
        }

        private void TabViewItem_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            var tab = (TabViewItem)sender;
            // PropertyChanging fires before the value changes, so IsSelected still being true
            // means this tab is about to lose selection, and its list saves its scroll position
            // now.
            if (e.PropertyName == TabViewItem.IsSelectedProperty.PropertyName && tab.IsSelected == true)
            {
                var listView = tab.Content.GetFirstChild<RSRListView>();
                listView?.PreserveScroll();
            }
        }

        private void TabViewItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var tab = (TabViewItem)sender;
            // After the change, true means the tab has just become selected; the restore runs on
            // the UI thread 200 ms later and is skipped if the tab holds no RSRListView.
            if (e.PropertyName == TabViewItem.IsSelectedProperty.PropertyName && tab.IsSelected == true)
            {
                var listView = tab.Content.GetFirstChild<RSRListView>();
                DispatcherHelper.PostOnUIThreadAfter(() => {
                    listView?.RestoreScroll();
                }, 200);
            }
        }

        public override async void OnShown(object sender, UICommand arg)
        {
            base.OnShown(sender, arg);
            SetHeaderFlags(UIHeaderFlags.BackNone, UIHeaderFlags.ActionProfile);

            // Paired with the removal in OnHide, so sync messages reach this view only while it is
            // shown.
            RSRMessagingCenter.UserDataSyncing.AddObservableSubscriber(this, userDataSyncCallback);

            if (arg is ShowJobListCommand showCommand)
            {
                // Each tab is selected only if it matches the requested value, so a matching
                // command leaves exactly one tab selected.
                ActiveTab.IsSelected = showCommand.Tab == ShowJobListCommand.JobsTab.Active;
                UpcomingTab.IsSelected = showCommand.Tab == ShowJobListCommand.JobsTab.Upcoming;
                CompletedTab.IsSelected = showCommand.Tab == ShowJobListCommand.JobsTab.Completed;
                PendingTab.IsSelected = showCommand.Tab == ShowJobListCommand.JobsTab.Pending;

                var hasNewRecord = showCommand.HasNewRecord;

                // The new-record flag is passed to the load, then cleared on the command after the
                // load so the same command does not repeat the success toast.
                await viewModel.LoadJobs(hasNewRecord);

                if (showCommand.HasNewRecord)
                {
                    showCommand.HasNewRecord = false;
                    await App.DialogService.ShowToastDialog(Resx.AppResources.RequestSendSuccess);
                }

                return;
            }

            // Any other command loads without the new-record flag.
            await viewModel.LoadJobs(false);
        }

        public override void OnHide()
        {
            base.OnHide();
            RSRMessagingCenter.UserDataSyncing.RemoveObservableSubscriber(this);
        }

        public override void BackCommandReceived(CommandRouteArg arg)
        {
            arg.Handled = NavigateBackwards(this);
        }

        private void AddButton_Tapped(object sender, EventArgs e)
        {
            // With no primary service client, the user goes to the service client list instead of
            // the request wizard.
            var primary = App.Data.ServiceClientTable.GetPrimary();
            if (primary == null)
            {
                SendCommand(this, new UICommand(UICommandType.ShowServiceClientsList));
            }
            else
            {
                SendCommand(this, new ShowWorkRequestWizard());
            }
        }

        /// <summary>
        /// Returns a new delegate on each read; its work is posted to the main thread because it
        /// changes bound view model flags and shows dialogs.
        /// </summary>
        private Action<object, UserDataSyncingState> userDataSyncCallback
        {
            get
            {
                return (sender, state) =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // A network error stops all four refresh indicators before the toast, a
                        // completed sync reloads the lists, and any other state is ignored.
                        if (state.Equals(UserDataSyncingState.RefreshNetworkError))
                        {
                            viewModel.IsRefreshingActive = false;
                            viewModel.IsRefreshingUpcoming = false;
                            viewModel.IsRefreshingCompleted = false;
                            viewModel.IsRefreshingPending = false;
                            await App.DialogService.ShowToastDialog(Resx.AppResources.NoNetworkErrorMessage);
                        }
                        else if (state.Equals(UserDataSyncingState.Completed))
                        {
                            await viewModel.LoadJobs(false);
                        }
                    });
                };
            }
        }

        private void JobsListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is JobViewModel job)
            {
                if (job.Job.RequestIsCompleted == false)
                {
                    SendCommand(this, new ShowJobDetailsCommand(job.Job));
                }
                else
                {
                    SendCommand(this, new ShowCompletedJobDetailsCommand(job.Job));
                }
            }
            else if (e.Item is PendingRequestViewModel pending)
            {
                // Prints an empty ID unless the original record is a Job.
                System.Console.WriteLine($"Tapped: {(pending.OriginalRecord as Job)?.PourID}");

                // A pending sync record reopens the wizard with that record, a pending Job opens
                // its details, and any other record type does nothing.
                if (pending.OriginalRecord is WorkRequestSync sync)
                {
                    SendCommand(this, new ShowWorkRequestWizard(sync));
                }
                else if (pending.OriginalRecord is Job pendingJob)
                {
                    SendCommand(this, new ShowJobDetailsCommand(pendingJob));
                }
            }
        }

        private void PendingJobSwipeView_SwipeEnded(object sender, SwipeEndedEventArgs e)
        {
            var swipe = sender as SwipeView;

            // Swiping a different row closes the previously swiped one with animation; if the
            // sender is not a SwipeView, swipe is null and the previous row is still closed.
            if (lastOpenSwipeView != null && lastOpenSwipeView != swipe)
            {
                lastOpenSwipeView.Close(animated: true);
            }

            lastOpenSwipeView = swipe;
        }

        private void ActiveBackToTop_Tapped(object sender, EventArgs e)
        {
            // Checks the count before taking item 0, so an empty list is not indexed; the scroll
            // is not animated.
            if (viewModel.ActiveCount > 0)
            {
                ActiveListView.ScrollTo(viewModel.ActiveJobs[0], ScrollToPosition.Start, false);
            }
        }

        private void UpcomingBackToTop_Tapped(object sender, EventArgs e)
        {
            // Same count guard and instant scroll for the upcoming list.
            if (viewModel.UpcomingCount > 0)
            {
                UpcomingListView.ScrollTo(viewModel.UpcomingJobs[0], ScrollToPosition.Start, false);
            }
        }

        private void CompletedBackToTop_Tapped(object sender, EventArgs e)
        {
            // Same count guard and instant scroll for the completed list.
            if (viewModel.CompletedCount > 0)
            {
                CompletedListView.ScrollTo(viewModel.CompletedJobs[0], ScrollToPosition.Start, false);
            }
        }

        private void PendingBackToTop_Tapped(object sender, EventArgs e)
        {
            // Same count guard and instant scroll for the pending list.
            if (viewModel.PendingCount > 0)
            {
                PendingListView.ScrollTo(viewModel.PendingJobs[0], ScrollToPosition.Start, false);
            }
        }
    }
}
