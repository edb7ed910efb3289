/*
 * Computes the home screen's job counters from the locally stored jobs. Today counts Active or
 * Upcoming jobs dated today, tomorrow counts only Upcoming ones, and completed counts Completed
 * jobs in a recent window. The count properties raise no notification themselves, so they change
 * on screen only when LoadWorkRequestCounts runs. The two Today...Jobs checks read the table
 * directly and don't depend on the counts.
 */
using System;
using System.Linq;
using RapidServiceRequest.Data;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Models;
using RapidServiceRequest.Services;
using RapidServiceRequest.ViewModels.Dialogs;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RapidServiceRequest.ViewModels.Home
{
    public class WorkRequestsViewModel : BaseViewModel
    {
        public WorkRequestsViewModel(AppData appData) : base(appData)
        {
        }

        public int TodayCount { get; set; }
        public int TomorrowCount { get; set; }
        public int CompletedCount { get; set; }
        
        public bool IsTodayCountNonZero => TodayCount 	> 0;
        public bool IsTomorrowCountNonZero => TomorrowCount > 0;
        public bool IsCompletedCountNonZero => CompletedCount > 0;

        public void LoadWorkRequestCounts()
        {
            var allJobs = appData.JobTable.GetAllLocal();

            // Status matching is exact and case-sensitive, and jobs without a JobTimeLocal never
            // count here or below.
            TodayCount = allJobs.Count(p => (p.RequestStatus == "Active" || p.RequestStatus == "Upcoming") && p.JobTimeLocal.HasValue && p.JobTimeLocal.Value.Date == DateTime.Today);

			TomorrowCount = allJobs.Count(p => p.RequestStatus == "Upcoming" && p.JobTimeLocal.HasValue && p.JobTimeLocal.Value.Date == DateTime.Today.AddDays(1));

            // The test is strictly greater than today minus 30 days. With today as day 0, a job on
            // day -29 counts and one on day -30 does not. There is no upper bound, so future dates
            // count too.
            CompletedCount = allJobs.Count(p => p.RequestStatus == "Completed" && p.JobTimeLocal.HasValue && p.JobTimeLocal.Value.Date > DateTime.Today.AddDays(-30));

            // All six notifications are raised by hand, including the three derived booleans,
            // since the setters notify nothing.
            OnPropertyChanged(nameof(TodayCount));
            OnPropertyChanged(nameof(TomorrowCount));
            OnPropertyChanged(nameof(CompletedCount));
            OnPropertyChanged(nameof(IsTodayCountNonZero));
            OnPropertyChanged(nameof(IsTomorrowCountNonZero));
            OnPropertyChanged(nameof(IsCompletedCountNonZero));
		}

        public bool TodayActiveJobs()
        {
	        // Unlike TodayCount, this test matches only Active jobs and re-reads the table on
	        // every call.
	        return appData.JobTable.GetAllLocal().Any(p => (p.RequestStatus == "Active") && p.JobTimeLocal.HasValue && p.JobTimeLocal.Value.Date == DateTime.Today);
		}

        public bool TodayUpcomingJobs()
        {
	        return appData.JobTable.GetAllLocal().Any(p => (p.RequestStatus == "Upcoming") && p.JobTimeLocal.HasValue && p.JobTimeLocal.Value.Date == DateTime.Today);
		}

    }
}
