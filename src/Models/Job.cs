/*
 * Holds one job row for the local SQLite table, together with display values derived from that
 * row. CreateFromDto fills the instance in place from a server DTO. It substitutes an address for
 * a blank jobsite name, then precomputes three hour-and-minute duration strings that are stored as
 * columns. Members marked Ignore are not persisted and are recomputed from the stored columns on
 * every read: status flags compare exact strings, and the date helpers convert the UTC job time to
 * local time. Equals compares each stored column except LocalJobsiteID.
 */
using MagicGradients;
using RapidServiceRequest.Data;
using RapidServiceRequest.Dto;
using System;
using Xamarin.Forms.Xaml;
using SQLite;
using RapidServiceRequest.Resx;
using Xamarin.Essentials;
using RapidServiceRequest.Common;
using RapidServiceRequest.Extensions;

namespace RapidServiceRequest.Models
{
    /// <summary>
    /// The primary key is not stored on its own; it is packed from ClientID and PourID, so both
    /// must be set before the row is saved or compared.
    /// </summary>
    [TableAttribute("job")]
    public class Job : ILongID, IFromDto<Job, JobDto>, IEquatable<Job>
    {
        /// <summary>
        /// Shifts ClientID into the upper 32 bits and ORs PourID into the lower bits; ClientID 5
        /// and PourID 7 give 5 × 4294967296 + 7 = 21474836487. The setter discards its value, so
        /// loading the id column changes nothing and ID is always recomputed from the current
        /// ClientID and PourID.
        /// </summary>
        [Column("id"), PrimaryKey]
        public long ID
        {
            get => (long)ClientID << 32 | (long)PourID;
            set { }
        }
        [Column("client_id")]
        public int ClientID { get; set; }
        [Column("contractor_id")]
        public int ContractorID { get; set; }
        [Column("contact_person_id")]
        public int ContactPersonID { get; set; }
        [Column("job_person_id")]
        public int? JobPersonID { get; set; }
        [Column("pour_id")]
        public int PourID { get; set; }
        [Column("jobsite_id")]
        public int JobsiteID { get; set; }
        /// <summary>
        /// The two flags below compare this against exact, case-sensitive strings; any other value,
        /// including null, leaves both false.
        /// </summary>
        [Column("request_status")]
        public string RequestStatus { get; set; }
        [Ignore]
        public bool RequestIsCompleted => RequestStatus == "Completed";
        [Ignore]
        public bool RequestIsPending => RequestStatus == "Pending";
        [Column("sort_order")]
        public int SortOrder { get; set; }
        [Column("request_site_id")]
        public int? RequestSiteID { get; set; }

        [Column("client_name")]
        public string ClientName { get; set; }
        [Column("contractor_name")]
        public string ContractorName { get; set; }
        [Column("jobsite_name")]
        public string JobsiteName { get; set; }
        /// <summary>
        /// JobsiteTypeIsOther is true for null and for every value other than the two exact strings
        /// tested.
        /// </summary>
        [Column("jobsite_type")]
        public string JobsiteType { get; set; }
        [Ignore]
        public bool JobsiteTypeIsCommercial => JobsiteType == "Commercial";
        [Ignore]
        public bool JobsiteTypeIsResidential => JobsiteType == "Residential";
        [Ignore]
        public bool JobsiteTypeIsOther => !JobsiteTypeIsCommercial && !JobsiteTypeIsResidential;

        [Column("location")]
        public string Location { get; set; }
        [Column("city")]
        public string City { get; set; }
        [Column("state")]
        public string State { get; set; }
        [Column("postal_code")]
        public string PostalCode { get; set; }
        [Column("parcel_number")]
        public string ParcelNumber { get; set; }
        [Column("xstreet")]
        public string XStreet { get; set; }
        [Column("bldg_lot")]
        public string BldgLot { get; set; }
        [Column("latitude")]
        public decimal Latitude { get; set; }
        [Column("longitude")]
        public decimal Longitude { get; set; }
        /// <summary>
        /// Joins the parts without checking for blanks, and null parts format as empty text;
        /// Location "L" with City, State and PostalCode null gives "L, ,  ".
        /// </summary>
        [Ignore]
        public string Address => $"{Location}, {City}, {State} {PostalCode}";

        /// <summary>
        /// Stored as a byte. Inside this class the bare name VerifyStatus binds to this property,
        /// so the enum below has to be reached through the Models namespace.
        /// </summary>
        [Column("verify_status")]
        public byte VerifyStatus { get; set; }
        [Ignore]
        public bool IsVerified => VerifyStatus == (int)Models.VerifyStatus.Verified;
        /// <summary>
        /// Returns "help" for every status other than Verified.
        /// </summary>
        [Ignore]
        public string VerifyIcon => VerifyStatus != (int)Models.VerifyStatus.Verified ? "help" : "check_circle";
        [Column("is_verify_requested")]
        public bool IsVerifyRequested { get; set; }
        [Column("is_powerline_present")]
        public bool IsPowerlinePresent { get; set; }
        [Column("is_cod")]
        public bool IsCOD { get; set; }
        /// <summary>
        /// The flags below compare exact strings; note that StatusIsCleared tests for "Clear", not
        /// "Cleared".
        /// </summary>
        [Column("job_status")]
        public string JobStatus { get; set; }
        [Ignore]
        public bool StatusIsCanceled => JobStatus == "Canceled";
        [Ignore]
        public bool StatusIsWillCall => JobStatus == "Will Call";
        [Ignore]
        public bool StatusIsWaitList => JobStatus == "Wait List";
        [Ignore]
        public bool StatusIsOrdered => JobStatus == "Ordered";
        [Ignore]
        public bool StatusIsAwaitingConfirmation => JobStatus == "Awaiting Confirmation";
        [Ignore]
        public bool StatusIsConfirmed => JobStatus == "Confirmed";
        [Ignore]
        public bool StatusIsBooked => JobStatus == "Booked";
        [Ignore]
        public bool StatusIsInRoute => JobStatus == "In Route";
        [Ignore]
        public bool StatusIsOnJob => JobStatus == "On Job";
        [Ignore]
        public bool StatusIsWashOut => JobStatus == "Wash Out";
        [Ignore]
        public bool StatusIsCleared => JobStatus == "Clear";
        [Ignore]
        public bool StatusIsReturning => JobStatus == "Returning";
        [Ignore]
        public bool StatusIsBackAtBase => JobStatus == "Back At Base";

        /// <summary>
        /// JobDateLocalString falls back to this value only when JobTimeUtc is null.
        /// </summary>
        [Column("job_date_client")]
        public DateTime JobDateClient { get; set; }
        [Column("job_time_utc")]
        public DateTimeOffset? JobTimeUtc { get; set; }
        /// <summary>
        /// Prefers the UTC job time converted by DateTimeUtil.UtcToLocal; when that time is null it
        /// formats JobDateClient with the same short-month pattern instead.
        /// </summary>
        [Ignore]
        public string JobDateLocalString => JobTimeUtc != null ? DateTimeUtil.UtcToLocal(JobTimeUtc.Value).ToString(DateTimeUtil.Constants.DateFormatShortMonth)
            : JobDateClient.ToString(DateTimeUtil.Constants.DateFormatShortMonth);
        /// <summary>
        /// Has no fallback to JobTimeClient: with JobTimeUtc null it shows the localized
        /// not-available text, even when a client time exists.
        /// </summary>
        [Ignore]
        public string JobTimeLocalString => JobTimeUtc != null ? DateTimeUtil.UtcToLocal(JobTimeUtc.Value).ToString(DateTimeUtil.Constants.TimeFormat) : AppResources.NotAvailable;
        [Ignore]
        public DateTime? JobTimeLocal => JobTimeUtc != null ? DateTimeUtil.UtcToLocal(JobTimeUtc.Value) : (DateTime?)null;
        [Column("job_time_client")]
        public DateTime? JobTimeClient { get; set; }
        [Column("call_time_utc")]
        public DateTimeOffset? CallTimeUtc { get; set; }
        [Column("call_time_client")]
        public DateTime? CallTimeClient { get; set; }
        [Column("confirm_time_utc")]
        public DateTimeOffset? ConfirmTimeUtc { get; set; }
        [Column("confirm_time_client")]
        public DateTime? ConfirmTimeClient { get; set; }
        /// <summary>
        /// CreateFromDto builds EtaDurationString from this value, and only when it is non-null.
        /// </summary>
        [Column("eta_minutes")]
        public int? EtaMinutes { get; set; }
        [Column("eta_duration_string")]
        public string EtaDurationString { get; set; }
        [Column("eta_miles")]
        public int? EtaMiles { get; set; }
        /// <summary>
        /// Empty when no distance is known; otherwise the number followed by the localized miles
        /// abbreviation.
        /// </summary>
        [Ignore]
        public string EtaMilesString => EtaMiles.HasValue ? $"{EtaMiles} {AppResources.Abbreviation_Miles}" : "";

        [Column("yards_estimated")]
        public decimal YardsEstimated { get; set; }
        /// <summary>
        /// Both yard strings use the same two-place formatting extension, so they line up when
        /// shown side by side.
        /// </summary>
        [Ignore]
        public string YardsEstimatedString => YardsEstimated.FormatUpToNDecimalPlaces(2);
        [Column("yards_pumped")]
        public decimal YardsPumped { get; set; }
        [Ignore]
        public string YardsPumpedString => YardsPumped.FormatUpToNDecimalPlaces(2);
        /// <summary>
        /// Uses a strict comparison, so equal pumped and estimated yards give false.
        /// </summary>
        [Ignore]
        public bool IsYardsPumpedGreaterThanEstimated => YardsPumped > YardsEstimated;
        [Column("eq_sent_size")]
        public string EqSentSize { get; set; }
        [Column("eq_min_size")]
        public string EqMinSize { get; set; }
        [Column("eq_max_size")]
        public string EqMaxSize { get; set; }

        /// <summary>
        /// The payment flags below match exact strings, so a status that matches none of them
        /// leaves all three false.
        /// </summary>
        [Column("payment_status")]
        public string PaymentStatus { get; set; }
        [Ignore]
        public bool PaymentIsAwaited => PaymentStatus == "Awaiting Payment";
        [Ignore]
        public bool PaymentIsPartial => PaymentStatus == "Partial Payment";
        [Ignore]
        public bool PaymentIsComplete => PaymentStatus == "Paid in Full";
        [Column("payment_total")]
        public decimal PaymentTotal { get; set; }
        [Column("payment_line_items")]
        public decimal PaymentLineItems { get; set; }
        [Column("payment_balance")]
        public decimal PaymentBalance { get; set; }

        /// <summary>
        /// DurationOnJobString is derived from this value in CreateFromDto and is not refreshed if
        /// the value is changed later.
        /// </summary>
        [Column("minutes_on_job")]
        public int MinutesOnJob { get; set; }
        [Column("duration_on_job_string")]
        public string DurationOnJobString { get; set; }
        [Column("minutes_traveled")]
        public int MinutesTraveled { get; set; }
        [Column("duration_traveled_string")]
        public string DurationTraveledString { get; set; }
        /// <summary>
        /// CreateFromDto does not write this value and Equals does not compare it, so it keeps
        /// whatever the instance already held.
        /// </summary>
        [Column("local_jobsite_id")]
        public int? LocalJobsiteID { get; set; }
        /// <summary>
        /// Treats coordinates of exactly 0,0 as missing and returns null; otherwise converts both
        /// decimals to double for the Location type.
        /// </summary>
        [Ignore]
        public Location LatLong => Latitude == 0 && Longitude == 0 ? null : new Location((double)Latitude, (double)Longitude);

        /// <summary>
        /// Overwrites this instance in place and returns it, so a call can be chained after new
        /// Job(). ID is not assigned here because it follows from ClientID and PourID.
        /// </summary>
        public Job CreateFromDto(JobDto dto)
        {
            ClientID = dto.ClientID;
            ContractorID = dto.ContractorID;
            ContactPersonID = dto.ContactPersonID;
            JobPersonID = dto.JobPersonID;
            PourID = dto.PourID;
            JobsiteID = dto.JobsiteID;
            RequestStatus = dto.RequestStatus;
            SortOrder = dto.SortOrder;
            RequestSiteID = dto.RequestSiteID;
            ClientName = dto.ClientName;
            ContractorName = dto.ContractorName;
            // A blank jobsite name is replaced by an address built the same way as Address, so
            // lists always have text to show for the jobsite.
            JobsiteName = dto.JobsiteName.IsNullOrWhitespace() ? $"{dto.Location}, {dto.City}, {dto.State} {dto.PostalCode}" : dto.JobsiteName;
            JobsiteType = dto.JobsiteType;
            Location = dto.Location;
            City = dto.City;
            State = dto.State;
            PostalCode = dto.PostalCode;
            ParcelNumber = dto.ParcelNumber;
            XStreet = dto.XStreet;
            BldgLot = dto.BldgLot;
            Latitude = dto.Latitude;
            Longitude = dto.Longitude;
            VerifyStatus = dto.VerifyStatus;
            IsVerifyRequested = dto.IsVerifyRequested;
            IsPowerlinePresent = dto.IsPowerlinePresent;
            IsCOD = dto.IsCOD;
            JobStatus = dto.JobStatus;
            JobDateClient = dto.JobDateClient;
            JobTimeUtc = dto.JobTimeUtc;
            JobTimeClient = dto.JobTimeClient;
            CallTimeUtc = dto.CallTimeUtc;
            CallTimeClient = dto.CallTimeClient;
            ConfirmTimeUtc = dto.ConfirmTimeUtc;
            ConfirmTimeClient = dto.ConfirmTimeClient;
            EtaMinutes = dto.EtaMinutes;
            EtaMiles = dto.EtaMiles;
            YardsEstimated = dto.YardsEstimated;
            YardsPumped = dto.YardsPumped;
            EqSentSize = dto.EqSentSize;
            EqMinSize = dto.EqMinSize;
            EqMaxSize = dto.EqMaxSize;
            PaymentStatus = dto.PaymentStatus;
            PaymentTotal = dto.PaymentTotal;
            PaymentLineItems = dto.PaymentLineItems;
            PaymentBalance = dto.PaymentBalance;
            MinutesOnJob = dto.MinutesOnJob;
            MinutesTraveled = dto.MinutesTraveled;

            // EtaDurationString is rewritten only when an ETA is present; with EtaMinutes null it
            // keeps its previous value, which is null on a new Job.
            if (EtaMinutes != null)
            {
                int minutesToGo = EtaMinutes.Value;

                // Hours are shown when there is at least one full hour or when the minutes divide
                // evenly by 60. So 125 gives 2 hours and 5 minutes, 120 gives "2" plus the hours
                // abbreviation and a trailing space, 45 gives a leading space before the minutes,
                // and 0 gives zero hours.
                string hours = minutesToGo / 60 > 0 || minutesToGo % 60 == 0 ? $"{minutesToGo / 60}{AppResources.Abbreviation_Hours}" : "";
                string minutes = minutesToGo % 60 > 0 ? $"{minutesToGo % 60}{AppResources.Abbreviation_Minutes}" : "";
                EtaDurationString = $"{hours} {minutes}";
            }

            {
                // Applies the same hour-and-minute rule as the ETA, but unconditionally because
                // MinutesOnJob is not nullable; a job with 0 minutes therefore shows zero hours
                // rather than an empty string.
                string hours = MinutesOnJob / 60 > 0 || MinutesOnJob % 60 == 0 ? $"{MinutesOnJob / 60}{AppResources.Abbreviation_Hours}" : "";
                string minutes = MinutesOnJob % 60 > 0 ? $"{MinutesOnJob % 60}{AppResources.Abbreviation_Minutes}" : "";
                DurationOnJobString = $"{hours} {minutes}";
            }

            {
                // Applies the same rule again for travel time; 90 minutes gives 1 hour and 30
                // minutes.
                string hours = MinutesTraveled / 60 > 0 || MinutesTraveled % 60 == 0 ? $"{MinutesTraveled / 60}{AppResources.Abbreviation_Hours}" : "";
                string minutes = MinutesTraveled % 60 > 0 ? $"{MinutesTraveled % 60}{AppResources.Abbreviation_Minutes}" : "";
                DurationTraveledString = $"{hours} {minutes}";
            }

            // Returning the instance lets the caller use the mapped object directly.
            return this;
        }

        /// <summary>
        /// Compares every stored column except LocalJobsiteID, including the precomputed duration
        /// strings. DateTimeOffset values compare by instant, so equal times with different offsets
        /// match. other is dereferenced without a check, so passing null throws
        /// NullReferenceException.
        /// </summary>
        public bool Equals(Job other)
        {
            return ID == other.ID
                && ClientID == other.ClientID
                && ContractorID == other.ContractorID
                && ContactPersonID == other.ContactPersonID
                && JobPersonID == other.JobPersonID
                && PourID == other.PourID
                && JobsiteID == other.JobsiteID
                && RequestStatus == other.RequestStatus
                && SortOrder == other.SortOrder
                && RequestSiteID == other.RequestSiteID
                && ClientName == other.ClientName
                && ContractorName == other.ContractorName
                && JobsiteName == other.JobsiteName
                && JobsiteType == other.JobsiteType
                && Location == other.Location
                && City == other.City
                && State == other.State
                && PostalCode == other.PostalCode
                && ParcelNumber == other.ParcelNumber
                && XStreet == other.XStreet
                && BldgLot == other.BldgLot
                && Latitude == other.Latitude
                && Longitude == other.Longitude
                && VerifyStatus == other.VerifyStatus
                && IsVerifyRequested == other.IsVerifyRequested
                && IsPowerlinePresent == other.IsPowerlinePresent
                && IsCOD == other.IsCOD
                && JobStatus == other.JobStatus
                && JobDateClient == other.JobDateClient
                && JobTimeUtc == other.JobTimeUtc
                && JobTimeClient == other.JobTimeClient
                && CallTimeUtc == other.CallTimeUtc
                && CallTimeClient == other.CallTimeClient
                && ConfirmTimeUtc == other.ConfirmTimeUtc
                && ConfirmTimeClient == other.ConfirmTimeClient
                && EtaMinutes == other.EtaMinutes
                && EtaDurationString == other.EtaDurationString
                && EtaMiles == other.EtaMiles
                && YardsEstimated == other.YardsEstimated
                && YardsPumped == other.YardsPumped
                && EqSentSize == other.EqSentSize
                && EqMinSize == other.EqMinSize
                && EqMaxSize == other.EqMaxSize
                && PaymentStatus == other.PaymentStatus
                && PaymentTotal == other.PaymentTotal
                && PaymentLineItems == other.PaymentLineItems
                && PaymentBalance == other.PaymentBalance
                && MinutesOnJob == other.MinutesOnJob
                && DurationOnJobString == other.DurationOnJobString
                && MinutesTraveled == other.MinutesTraveled
                && DurationTraveledString == other.DurationTraveledString;
        }
    }

}
