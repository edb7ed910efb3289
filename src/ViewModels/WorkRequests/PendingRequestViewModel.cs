/*
 * Builds one row for a list that mixes locally saved requests that are not yet sent with jobs that
 * already exist. Each constructor fills the display fields once from its source: a WorkRequestSync
 * with its ServiceClient, or a Job. For the pending case, the job date and time are parsed from
 * strings with a sentinel for failures. For the Job case, the status visuals are copied from a
 * temporary JobViewModel. Only SwipeBehaviour raises change notifications, so the other values are
 * fixed after construction. The delete callback is stored for the view to invoke.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using RapidServiceRequest.Common;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Resx;
using RapidServiceRequest.Views.Controls;

namespace RapidServiceRequest.ViewModels.WorkRequests
{
    /// <summary>
    /// Holds copies of its source values, not live views, so later changes to the source record are
    /// not reflected here.
    /// </summary>
    public class PendingRequestViewModel : INotifyPropertyChanged
    {
        #region Properties

        public string ClientName { get; set; }
        public DateTime? JobDateTimeLocal { get; set; }
        public string JobDateLocalString { get; set; }
        public string JobTimeLocalString { get; set; }
        public string SiteName { get; set; }
        public string SiteAddress { get; set; }
        public byte SiteVerifyStatus { get; set; }
        /// <summary>
        /// Only Verified counts as verified; any other value shows the "help" icon.
        /// </summary>
        public bool SiteIsVerified => SiteVerifyStatus == (int)Models.VerifyStatus.Verified;

        /// <summary>
        /// Chooses the site verification icon with the same rule as SiteIsVerified: only Verified
        /// gives "check_circle".
        /// </summary>
        public string SiteVerifyIcon
        {
            get
            {
                if (SiteVerifyStatus == (int)Models.VerifyStatus.Verified)
                    return "check_circle";

                return "help";
            }
        }

        /// <summary>
        /// Keeps the source object, either a WorkRequestSync or a Job depending on the constructor,
        /// so handlers can reach the underlying record.
        /// </summary>
        public object OriginalRecord { get; set; }

        public bool CanDelete { get; set; }

        private SwipeBehaviorOnInvoked swipeBehaviour;
        public SwipeBehaviorOnInvoked SwipeBehaviour
        {
            get => swipeBehaviour;
            set
            {
                if (swipeBehaviour == value)
                    return;

                swipeBehaviour = value;
                OnPropertyChanged();
            }
        }

        public string JobStatusName { get; set; }

        public Color JobStatusColor { get; }

        public string JobStatusIcon { get; }

        public double JobStatusIconSize { get; }

        public string JobStatusIconFont { get; }

        public Thickness JobStatusIconPadding { get; }

        /// <summary>
        /// Rows built from a WorkRequestSync always get 0 because that constructor sets the pending
        /// label. Rows built from a Job get 1 unless their status name equals that same label.
        /// </summary>
        public int IsJobSent => JobStatusName == AppResources.JobStatus_Pending ? 0 : 1;

        public DateTime? JobDate { get; set; }

        public Func<object, Task<bool>> DeletePendingJobTappedFunction { get; }

        #endregion

        #region Property Changed

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName]string propertyName = "")
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Base constructor chained by both others so the delete callback is always stored.
        /// </summary>
        public PendingRequestViewModel(Func<object, Task<bool>> deletePendingJobTappedFunction)
        {
            DeletePendingJobTappedFunction = deletePendingJobTappedFunction;
        }

        public PendingRequestViewModel(Func<object, Task<bool>> deletePendingJobTappedFunction, Models.WorkRequestSync pendingRequest, Models.ServiceClient serviceClient) : this(deletePendingJobTappedFunction)
        {
            ClientName = serviceClient.ServiceClientName;

            // A sentinel meaning "not parsed". TryParse sets its out value to DateTime.MinValue on
            // failure, not to this sentinel. A failed parse therefore resets the value to the
            // sentinel before the checks below.
            var defaultDateTimeValue = new DateTime(1900, 01, 01, 00, 00, 00);

            var jobDateLocal = defaultDateTimeValue;
            var jobTimeLocal = defaultDateTimeValue;

            // The whitespace check runs first, so TryParse is never called on empty input. A
            // failure in either check resets to the sentinel and shows the NotAvailable text.
            if (pendingRequest.JobDate.IsNullOrWhitespace() || !DateTime.TryParse(pendingRequest.JobDate, out jobDateLocal))
            {
                jobDateLocal = defaultDateTimeValue;
                JobDateLocalString = AppResources.NotAvailable;
            }
            else
            {
                // Only successfully parsed values are converted from UTC to local before
                // formatting.
                jobDateLocal = jobDateLocal.UtcToLocal();
                JobDateLocalString = jobDateLocal.ToString(Common.DateTimeUtil.Constants.DateFormatShortMonth);
            }

            if (pendingRequest.JobTime.IsNullOrWhitespace() || !DateTime.TryParse(pendingRequest.JobTime, out jobTimeLocal))
            {
                jobTimeLocal = defaultDateTimeValue;
                JobTimeLocalString = AppResources.NotAvailable;
            }
            else
            {
                jobTimeLocal = jobTimeLocal.UtcToLocal();
                JobTimeLocalString = jobTimeLocal.ToString(Common.DateTimeUtil.Constants.TimeFormat);
            }

            // JobDate is set only when the date parsed, and JobDateTimeLocal only when both parts
            // parsed; otherwise both stay null.
            if (jobDateLocal != defaultDateTimeValue) JobDate = jobDateLocal.Date;

            if (jobDateLocal != defaultDateTimeValue && jobTimeLocal != defaultDateTimeValue)
            {
                // Combines the converted date's day with the converted time's time of day, for
                // example a time of 14:30 gives that day at 14:30.
                JobDateTimeLocal = jobDateLocal.Date.Add(jobTimeLocal.TimeOfDay);
            };

            SiteName = pendingRequest.LocalSelectedSiteName;
            SiteAddress = pendingRequest.LocalSelectedSiteAddress;
            SiteVerifyStatus = pendingRequest.LocalSelectedSiteVerifyStatus;

            OriginalRecord = pendingRequest;
            // Only locally pending requests can be deleted; rows built from a Job set CanDelete to
            // false.
            CanDelete = true;
            SwipeBehaviour = SwipeBehaviorOnInvoked.RemainOpen;

            JobStatusName = AppResources.JobStatus_Pending;
            JobStatusColor = Application.Current.GetAppPrimaryColor();
            JobStatusIcon = "border_color";
            JobStatusIconSize = Views.Controls.IconFontType.Material.ToFontSize();
            JobStatusIconFont = Views.Controls.IconFontType.Material.ToFontFamily();
            JobStatusIconPadding = Views.Controls.IconFontType.Material.ToPadding();
        }

        /// <summary>
        /// Copies preformatted strings from the job instead of parsing. JobDateTimeLocal stays null
        /// when the job has no UTC time.
        /// </summary>
        public PendingRequestViewModel(Func<object, Task<bool>> deletePendingJobTappedFunction, Models.Job job) : this(deletePendingJobTappedFunction)
        {
            ClientName = job.ClientName;
            JobDate = job.JobDateClient;

            if (job.JobTimeUtc.HasValue)
                JobDateTimeLocal = job.JobTimeUtc.Value.UtcToLocal();

            JobDateLocalString = job.JobDateLocalString;
            JobTimeLocalString = job.JobTimeLocalString;
            SiteName = job.JobsiteName;
            SiteAddress = job.Address;
            SiteVerifyStatus = job.VerifyStatus;

            OriginalRecord = job;
            CanDelete = false;
            SwipeBehaviour = SwipeBehaviorOnInvoked.RemainOpen;

            // The object initializer goes through the Job setter, so the status getters see the
            // job. The resulting values are copied once and the temporary view model is discarded.
            var jobStatus = new JobViewModel {Job = job};

            JobStatusName = jobStatus.JobStatusName;
            JobStatusColor = jobStatus.JobStatusColor;
            JobStatusIcon = jobStatus.JobStatusIcon;
            JobStatusIconSize = jobStatus.JobStatusIconSize;
            JobStatusIconFont = jobStatus.JobStatusIconFont;
            JobStatusIconPadding = jobStatus.JobStatusIconPadding;
        }

        #endregion
    }
}
