/*
 * Shows a work-request summary whose view model is built from the app's shared data. Tapping a row
 * sends a ShowJobListCommand naming the jobs tab to open, and callers can refresh the counts
 * through LoadWorkRequestCounts.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RapidServiceRequest.ViewModels.Home;
using RapidServiceRequest.ViewModels;
using RapidServiceRequest.Common;
using RapidServiceRequest.Resx;

namespace RapidServiceRequest.Views.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkRequestsView : RSRContentView
    {
        private readonly WorkRequestsViewModel viewModel;

        public WorkRequestsView()
        {
            InitializeComponent();

            // The one instance serves as binding context and is kept so the tap handlers can query
            // it.
            BindingContext = viewModel = new WorkRequestsViewModel( RSRApp.Instance.Data );
        }

        public void LoadWorkRequestCounts()
        {
            viewModel?.LoadWorkRequestCounts();
        }

        void TodaysRequests_Tapped(object sender, EventArgs e)
        {
            // Opens Active when today has active jobs, otherwise Upcoming if today has upcoming
            // ones, and falls back to Active when neither holds.
            if ( viewModel.TodayActiveJobs() )
                SendCommand( this, new ShowJobListCommand( ShowJobListCommand.JobsTab.Active ) );
            else if ( viewModel.TodayUpcomingJobs() )
                SendCommand( this, new ShowJobListCommand( ShowJobListCommand.JobsTab.Upcoming ) );
            else
                SendCommand( this, new ShowJobListCommand( ShowJobListCommand.JobsTab.Active ) );
        }

        void TomorrowsRequests_Tapped(object sender, EventArgs e)
        {
            SendCommand( this, new ShowJobListCommand( ShowJobListCommand.JobsTab.Upcoming ) );
        }

        void CompletedRequests_Tapped(object sender, EventArgs e)
        {
            SendCommand( this, new ShowJobListCommand( ShowJobListCommand.JobsTab.Completed ) );
        }
    }
}
