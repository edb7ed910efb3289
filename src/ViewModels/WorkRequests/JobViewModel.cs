/*
 * Wraps a single Models.Job and turns its raw fields and status flags into display-ready strings,
 * colours, icon names and icon font settings for data binding. Every derived property reads the
 * current job on each access and holds no cache, so the only state is the wrapped job. Assigning a
 * different job through the Job setter raises change notifications for all derived properties at
 * once through NotifyUIChanges. Most getters first test whether the job exists and whether its
 * request is pending or completed. They return null, an empty string or Transparent when the value
 * does not apply to that stage.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RapidServiceRequest.Common;
using RapidServiceRequest.Data;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Resx;
using RapidServiceRequest.Views.Controls;
using Xamarin.Essentials;

namespace RapidServiceRequest.ViewModels.WorkRequests
{
    /// <summary>
    /// Exposes ID through ILongID and compares by wrapped job through IEquatable, so lists can
    /// identify and match rows by their job.
    /// </summary>
    public class JobViewModel : INotifyPropertyChanged, ILongID, IEquatable<JobViewModel>
    {
        #region Properties

        /// <summary>
        /// Backing field read directly by most getters after they check Job for null; the Job
        /// property and this field always hold the same reference.
        /// </summary>
        private Models.Job job;
        public Models.Job Job
        {
            get => job;
            set
            {
                // Uses static object.Equals, so null-to-null assignments are ignored and otherwise
                // Models.Job equality decides whether anything is raised.
                if (Equals(job, value))
                    return;

                job = value;
                OnPropertyChanged();

                // Every derived property depends on the job, so a single job change must refresh
                // all bound values, not just Job itself.
                NotifyUIChanges();
            }
        }

        /// <summary>
        /// Returns empty while the request is pending or absent, otherwise a dollar-prefixed N2
        /// amount, for example 1234.5 becomes "$1,234.50" under a culture that uses comma grouping.
        /// </summary>
        public string PaymentLineItems
        {
            get
            {
                if (Job == null || Job.RequestIsPending)
                    return string.Empty;

                return $"${job.PaymentLineItems:N2}";
            }
        }

        /// <summary>
        /// N2 always yields two decimals, so ending in "00" means zero cents; the last three
        /// characters, separator included, are dropped, so "$1,234.00" becomes "$1,234" while
        /// "$1,234.50" is unchanged. An empty input stays empty because it cannot end in "00".
        /// </summary>
        public string PaymentLineItemsRounded
        {
            get
            {
                var value = PaymentLineItems;
                if (value.EndsWith("00"))
                    value = value.Substring(0, value.Length - 3);

                return value;
            }
        }

        public string PaymentTotal
        {
            get
            {
                // Unlike PaymentLineItems, totals and balance appear only once the request is
                // completed, and are empty before that.
                if (Job == null || !Job.RequestIsCompleted)
                    return string.Empty;

                return $"${job.PaymentTotal:N2}";
            }
        }

        public string PaymentTotalRounded
        {
            get
            {
                var value = PaymentTotal;
                if (value.EndsWith("00"))
                    value = value.Substring(0, value.Length - 3);

                return value;
            }
        }

        public string PaymentBalance
        {
            get
            {
                if (Job == null || !Job.RequestIsCompleted)
                    return string.Empty;

                return $"${job.PaymentBalance:N2}";
            }
        }

        /// <summary>
        /// Returns null before completion, and the localized text of the first payment flag that is
        /// set. Completed jobs with no payment flag get an empty string, so a binding can tell "not
        /// applicable" from "unknown".
        /// </summary>
        public string PaymentStatus
        {
            get
            {
                if (Job == null || !job.RequestIsCompleted)
                    return null;

                if (job.PaymentIsAwaited)
                    return AppResources.PaymentIsAwaited;

                if (job.PaymentIsPartial)
                    return AppResources.PaymentIsPartial;

                if (job.PaymentIsComplete)
                    return AppResources.PaymentIsComplete;

                return string.Empty;
            }
        }

        /// <summary>
        /// Checks the same flags in the same order as PaymentStatus, so the colour always pairs
        /// with the text shown; no matching flag gives Transparent.
        /// </summary>
        public Xamarin.Forms.Color PaymentStatusColor
        {
            get
            {
                if (Job == null || !job.RequestIsCompleted)
                    return Xamarin.Forms.Color.Transparent;

                if (job.PaymentIsAwaited)
                    return Xamarin.Forms.Color.FromHex("#DC3545");

                if (job.PaymentIsPartial)
                    return Xamarin.Forms.Color.FromHex("#FFA500");

                if (job.PaymentIsComplete)
                    return Xamarin.Forms.Color.FromHex("#28A745");

                return Xamarin.Forms.Color.Transparent;
            }
        }

        /// <summary>
        /// Flags are tested in a fixed order and the first true one wins, so if a job reports
        /// several status flags the earlier check decides the colour. Some statuses share the app
        /// primary colour.
        /// </summary>
        public Xamarin.Forms.Color JobStatusColor
        {
            get
            {
                if (Job == null)
                    return Xamarin.Forms.Color.Transparent;

                if (job.StatusIsCanceled)
                    return Xamarin.Forms.Color.Gray;

                if (job.StatusIsWillCall)
                    return Xamarin.Forms.Color.FromHex("#17A2B8");

                if (job.StatusIsWaitList)
                    return Xamarin.Forms.Application.Current.GetAppPrimaryColor();

                if (job.StatusIsOrdered)
                    return Xamarin.Forms.Application.Current.GetAppPrimaryColor();

                if (job.StatusIsAwaitingConfirmation)
                    return Xamarin.Forms.Color.FromHex("#EB9834");

                if (job.StatusIsConfirmed)
                    return Xamarin.Forms.Color.FromHex("#28A745");

                if (job.StatusIsBooked)
                    return Xamarin.Forms.Application.Current.GetAppPrimaryColor();

                if (job.StatusIsInRoute)
                    return Xamarin.Forms.Color.FromHex("#28A745");

                if (job.StatusIsOnJob)
                    return Xamarin.Forms.Color.FromHex("#FFA500");

                if (job.StatusIsWashOut)
                    return Xamarin.Forms.Color.DarkBlue;

                if (job.StatusIsCleared)
                    return Xamarin.Forms.Color.DarkGreen;

                if (job.StatusIsReturning)
                    return Xamarin.Forms.Color.FromHex("#17A2B8");

                if (job.StatusIsBackAtBase)
                    return Xamarin.Forms.Color.Navy;

                return Xamarin.Forms.Color.Transparent;
            }
        }

        /// <summary>
        /// Follows the same flag order as JobStatusColor and JobStatusName. Each string is an icon
        /// glyph name rendered with the font from JobStatusIconFont; an unmatched or missing job
        /// gives an empty string.
        /// </summary>
        public string JobStatusIcon
        {
            get
            {
                if (Job == null)
                    return string.Empty;

                if (job.StatusIsCanceled)
                    return "cancel";

                if (job.StatusIsWillCall)
                    return "phone_forwarded";

                if (job.StatusIsWaitList)
                    return "pause_circle_outline";

                if (job.StatusIsOrdered)
                    return "map";

                if (job.StatusIsAwaitingConfirmation)
                    return "phone_callback";

                if (job.StatusIsConfirmed)
                    return "check";

                if (job.StatusIsBooked)
                    return "thumb_up";

                if (job.StatusIsInRoute)
                    return "near_me";

                if (job.StatusIsOnJob)
                    return "my_location";

                if (job.StatusIsWashOut)
                    return "opacity";

                if (job.StatusIsCleared)
                    return "check";

                if (job.StatusIsReturning)
                    return "keyboard_return";

                if (job.StatusIsBackAtBase)
                    return "home";

                return string.Empty;
            }
        }

        /// <summary>
        /// Passes through the job's own status text but hides it (null) once the request is
        /// completed.
        /// </summary>
        public string JobStatus
        {
            get
            {
                if (Job == null || Job.RequestIsCompleted)
                    return null;

                return job.JobStatus;
            }
        }

        public Location LatLong => Job?.LatLong;

        /// <summary>
        /// Every branch, including the fallback, returns Material, so the padding, font family and
        /// size derived from it are the same for every status.
        /// </summary>
        public IconFontType JobStatusIconType
        {
            get
            {
                if (Job == null || Job.RequestIsCompleted)
                    return IconFontType.Material;

                if (job.StatusIsCanceled)
                    return IconFontType.Material;

                if (job.StatusIsWillCall)
                    return IconFontType.Material;

                if (job.StatusIsWaitList)
                    return IconFontType.Material;

                if (job.StatusIsOrdered)
                    return IconFontType.Material;

                if (job.StatusIsAwaitingConfirmation)
                    return IconFontType.Material;

                if (job.StatusIsConfirmed)
                    return IconFontType.Material;

                if (job.StatusIsBooked)
                    return IconFontType.Material;

                if (job.StatusIsInRoute)
                    return IconFontType.Material;

                if (job.StatusIsOnJob)
                    return IconFontType.Material;

                if (job.StatusIsWashOut)
                    return IconFontType.Material;

                if (job.StatusIsCleared)
                    return IconFontType.Material;

                if (job.StatusIsReturning)
                    return IconFontType.Material;

                return IconFontType.Material;
            }
        }

        /// <summary>
        /// Localized label matching the icon and colour order above; completed or missing jobs give
        /// an empty string rather than null.
        /// </summary>
        public string JobStatusName
        {
            get
            {
                if (Job == null || Job.RequestIsCompleted)
                    return string.Empty;

                if (job.StatusIsCanceled)
                    return AppResources.JobStatus_Canceled;

                if (job.StatusIsWillCall)
                    return AppResources.JobStatus_WillCall;

                if (job.StatusIsWaitList)
                    return AppResources.JobStatus_WaitList;

                if (job.StatusIsOrdered)
                    return AppResources.JobStatus_Ordered;

                if (job.StatusIsAwaitingConfirmation)
                    return AppResources.JobStatus_AwaitingConfirmation;

                if (job.StatusIsConfirmed)
                    return AppResources.JobStatus_Confirmed;

                if (job.StatusIsBooked)
                    return AppResources.JobStatus_Booked;

                if (job.StatusIsInRoute)
                    return AppResources.JobStatus_InRoute;

                if (job.StatusIsOnJob)
                    return AppResources.JobStatus_OnJob;

                if (job.StatusIsWashOut)
                    return AppResources.JobStatus_WashOut;

                if (job.StatusIsCleared)
                    return AppResources.JobStatus_Cleared;

                if (job.StatusIsReturning)
                    return AppResources.JobStatus_Returning;

                if (job.StatusIsBackAtBase)
                    return AppResources.JobStatus_BackAtBase;

                return string.Empty;
            }
        }

        /// <summary>
        /// These three derive from JobStatusIconType through its extension methods, so they must be
        /// re-notified whenever the job changes.
        /// </summary>
        public Xamarin.Forms.Thickness JobStatusIconPadding => JobStatusIconType.ToPadding();

        public string JobStatusIconFont => JobStatusIconType.ToFontFamily();

        public double JobStatusIconSize => JobStatusIconType.ToFontSize();

        /// <summary>
        /// Chooses an icon from the jobsite type flags in the order commercial, residential, other;
        /// no flag set gives an empty string.
        /// </summary>
        public string JobsiteTypeIcon
        {
            get
            {
                if (Job == null)
                    return string.Empty;

                if (job.JobsiteTypeIsCommercial)
                    return "business";

                if (job.JobsiteTypeIsResidential)
                    return "home";

                if (job.JobsiteTypeIsOther)
                    return "landscape";

                return string.Empty;
            }
        }

        public IconFontType JobsiteTypeIconType
        {
            get
            {
                if (Job == null)
                    return IconFontType.Material;

                if (job.JobsiteTypeIsCommercial)
                    return IconFontType.Material;

                if (job.JobsiteTypeIsResidential)
                    return IconFontType.Material;

                if (job.JobsiteTypeIsOther)
                    return IconFontType.Material;

                return IconFontType.Material;
            }
        }

        public Xamarin.Forms.Thickness JobsiteTypeIconPadding => JobsiteTypeIconType.ToPadding();

        public string JobsiteTypeIconFont => JobsiteTypeIconType.ToFontFamily();

        public double JobsiteTypeIconSize => JobsiteTypeIconType.ToFontSize();

        /// <summary>
        /// ETA values apply only while the request is not completed. The travel and on-job
        /// durations below apply only after completion, so the two groups never show together.
        /// </summary>
        public string EtaDuration
        {
            get
            {
                if (Job == null || Job.RequestIsCompleted)
                    return null;

                return job.EtaDurationString;
            }
        }

        public string EtaMiles
        {
            get
            {
                if (Job == null || Job.RequestIsCompleted)
                    return null;

                // The nullable value is formatted as-is with a " mi" suffix, for example 12.5
                // gives "12.5 mi"; no value gives null rather than an empty label.
                if (job.EtaMiles.HasValue)
                    return $"{Job.EtaMiles} mi";

                return null;
            }
        }

        public string DurationTraveled
        {
            get
            {
                if (Job == null || !Job.RequestIsCompleted)
                    return null;

                return job.DurationTraveledString;
            }
        }

        public string DurationOnJob
        {
            get
            {
                if (Job == null || !Job.RequestIsCompleted)
                    return null;

                return job.DurationOnJobString;
            }
        }

        /// <summary>
        /// Null when there is no job or no call time. Otherwise the UTC value goes through
        /// UtcToLocal and is formatted with the shared TimeFormat.
        /// </summary>
        public string CallTime
        {
            get
            {
                if (Job == null || !Job.CallTimeUtc.HasValue)
                    return null;

                return Job.CallTimeUtc.Value.UtcToLocal().ToString(Common.DateTimeUtil.Constants.TimeFormat);
            }
        }

        public string ConfirmTime
        {
            get
            {
                if (Job == null || !Job.ConfirmTimeUtc.HasValue)
                    return null;

                return Job.ConfirmTimeUtc.Value.UtcToLocal().ToString(Common.DateTimeUtil.Constants.TimeFormat);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Public so callers can refresh bindings after changing fields inside the same Job
        /// instance, a case the Job setter skips because the reference is equal.
        /// </summary>
        public void NotifyUIChanges()
        {
            OnPropertyChanged(nameof(JobStatus));
            OnPropertyChanged(nameof(EtaMiles));
            OnPropertyChanged(nameof(EtaDuration));
            OnPropertyChanged(nameof(DurationOnJob));
            OnPropertyChanged(nameof(DurationTraveled));
            OnPropertyChanged(nameof(PaymentLineItems));
            OnPropertyChanged(nameof(PaymentLineItemsRounded));
            OnPropertyChanged(nameof(PaymentTotal));
            OnPropertyChanged(nameof(PaymentTotalRounded));
            OnPropertyChanged(nameof(PaymentBalance));
            OnPropertyChanged(nameof(CallTime));
            OnPropertyChanged(nameof(ConfirmTime));
            OnPropertyChanged(nameof(JobStatusName));
            OnPropertyChanged(nameof(JobStatusIcon));
            OnPropertyChanged(nameof(JobStatusIconType));
            OnPropertyChanged(nameof(JobStatusColor));
            OnPropertyChanged(nameof(JobStatusIconSize));
            OnPropertyChanged(nameof(JobStatusIconFont));
            OnPropertyChanged(nameof(JobStatusIconPadding));
            OnPropertyChanged(nameof(JobsiteTypeIcon));
            OnPropertyChanged(nameof(JobsiteTypeIconType));
            OnPropertyChanged(nameof(JobsiteTypeIconSize));
            OnPropertyChanged(nameof(JobsiteTypeIconFont));
            OnPropertyChanged(nameof(JobsiteTypeIconPadding));
            OnPropertyChanged(nameof(PaymentStatus));
            OnPropertyChanged(nameof(PaymentStatusColor));
            // Job is raised again here even though the setter already raised it, so callers of
            // NotifyUIChanges alone also refresh bindings on Job.
            OnPropertyChanged(nameof(Job));
            OnPropertyChanged(nameof(LatLong));
        }

        #endregion

        #region Constructor

        public JobViewModel()
        {
        }

        /// <summary>
        /// Sets the field directly, so no notifications fire; this is acceptable only because
        /// nothing can be subscribed yet.
        /// </summary>
        public JobViewModel(Models.Job job)
        {
            this.job = job;
        }

        #endregion

        #region Property Changed

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this with no
        /// argument. The handler is copied to a local before the null-conditional invoke.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// Falls back to 0 when no job is wrapped, so models without a job all share ID 0.
        /// </summary>
        public long ID => Job?.ID ?? 0;

        public static JobViewModel Create(Models.Job job)
        {
            return new JobViewModel(job);
        }

        /// <summary>
        /// Delegates to Models.Job equality. A model with no job is never equal to anything, and
        /// when the other model has no job a new empty Models.Job is used for the comparison.
        /// </summary>
        public bool Equals(JobViewModel other)
        {
            return Job?.Equals(other.Job ?? new Models.Job()) ?? false;
        }
    }
}
