/*
 * Shows a jobsite's jobs and pending requests through a view model built from the app's shared
 * data. When the tab is shown, it takes the jobsite from a ShowTabCommand and reloads the jobs.
 * Taps on list items become commands that open job details or the work request wizard. Swiping a
 * row closes the row that was swiped before, and a tap target scrolls back to the first job.
 */
using RapidServiceRequest.Models;
using RapidServiceRequest.ViewModels.Jobsites;
using RapidServiceRequest.ViewModels.WorkRequests;
using Xamarin.Forms;
using RapidServiceRequest.Common;
using System;

namespace RapidServiceRequest.Views.Jobsites
{
    public partial class JobsiteRequestsTabView : RSRScreenContentView
    {
        readonly JobsiteRequestTabViewModel viewModel;
        SwipeView lastOpenSwipeView;

        public JobsiteRequestsTabView()
        {
            InitializeComponent();

            BindingContext = viewModel = new JobsiteRequestTabViewModel(RSRApp.Instance.Data);
        }

        public override void OnShown(object sender, UICommand arg)
        {
            base.OnShown(sender, arg);

            // If arg is not a ShowTabCommand or its Data is not a Jobsite, Jobsite is set to null
            // before the load.
            viewModel.Jobsite = (arg as ShowTabCommand)?.Data as Jobsite;
            viewModel?.LoadJobs(false);
        }

        void JobsListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // An item is either a JobViewModel or a PendingRequestViewModel, and the first match
            // sends its command and returns.
            var job = e.Item as JobViewModel;
            if (job != null)
            {
                SendCommand(this, new ShowJobDetailsCommand(job.Job));
                return;
            }

            var pendingOrWorkRequestSync = e.Item as PendingRequestViewModel;
            if (pendingOrWorkRequestSync != null)
            {
                Console.WriteLine($"Tapped: {(pendingOrWorkRequestSync.OriginalRecord as Job)?.PourID}");

                // WorkRequestSync is checked first and opens the wizard; a Job record opens
                // details, and any other record type does nothing.
                var pendingJob = pendingOrWorkRequestSync.OriginalRecord as WorkRequestSync;
                if (pendingJob != null)
                {
                    SendCommand(this, new ShowWorkRequestWizard(pendingJob));
                    return;
                }

                var upcomingJob = pendingOrWorkRequestSync.OriginalRecord as Job;
                if(upcomingJob != null)
                {
                    SendCommand(this, new ShowJobDetailsCommand(upcomingJob));
                }
            }
        }

        void PendingJobSwipeView_SwipeEnded(object sender, SwipeEndedEventArgs e)
        {
            SwipeView swipeView = sender as SwipeView;

            // The previous row is closed only when a different row was swiped, so swiping the same
            // row again leaves it open.
            if (lastOpenSwipeView != null && lastOpenSwipeView != swipeView)
            {
                lastOpenSwipeView.Close(true);
            }
            lastOpenSwipeView = swipeView;
        }

        void BackToTop_Tapped(object sender, EventArgs e)
        {
            // Skipping the scroll on an empty list avoids reading Jobs[0].
            if (viewModel.Jobs.Count > 0)
            {
                JobsListView.ScrollTo(viewModel.Jobs[0], ScrollToPosition.Start, false);
            }
        }
    }
}
