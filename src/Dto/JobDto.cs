/*
 * Flat record of one job. It holds the client, contractor, contact and jobsite IDs, the jobsite's
 * name, type and address, its coordinates and verification flags, and the job's status, times,
 * ETA, volumes, equipment sizes, payment figures and minutes. It has data only, with no behavior.
 */
using System;

namespace RapidServiceRequest.Dto
{
    public class JobDto
    {
        public int ClientID { get; set; }
        public int ContractorID { get; set; }
        public int ContactPersonID { get; set; }
        /// <summary>
        /// Nullable, unlike the other IDs above, so a job can have no job person.
        /// </summary>
        public int? JobPersonID { get; set; }
        public int PourID { get; set; }
        public int JobsiteID { get; set; }
        /// <summary>
        /// A status kept as free text. It is separate from JobStatus further down.
        /// </summary>
        public string RequestStatus { get; set; }
        public int SortOrder { get; set; }


        public string ClientName { get; set; }
        public string ContractorName { get; set; }

        public string JobsiteName { get; set; }
        public string JobsiteType { get; set; }
        public string Location { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string ParcelNumber { get; set; }
        public string XStreet { get; set; }
        public string BldgLot { get; set; }
        /// <summary>
        /// Decimal rather than double, matching the other jobsite DTOs, so coordinates copy across
        /// without conversion.
        /// </summary>
        public decimal Latitude { get; set; }

        public decimal Longitude { get; set; }

        public byte VerifyStatus { get; set; }
        public bool IsVerifyRequested { get; set; }

        public bool IsPowerlinePresent { get; set; }
        public bool IsCOD { get; set; }

        // Actual Job
        public string JobStatus { get; set; }
        public DateTime JobDateClient { get; set; }

        /// <summary>
        /// Each time has a pair: a nullable DateTimeOffset with a Utc suffix and a nullable
        /// DateTime with a Client suffix. This class does not keep the two in step. JobDateClient
        /// has no pair and cannot be null.
        /// </summary>
        public DateTimeOffset? JobTimeUtc { get; set; }
        public DateTime? JobTimeClient { get; set; }

        public DateTimeOffset? CallTimeUtc { get; set; }
        public DateTime? CallTimeClient { get; set; }


        public DateTimeOffset? ConfirmTimeUtc { get; set; }
        public DateTime? ConfirmTimeClient { get; set; }


        /// <summary>
        /// Null means no ETA is known, which is not the same as zero minutes or miles.
        /// </summary>
        public int? EtaMinutes { get; set; }
        public int? EtaMiles { get; set; }
        public decimal YardsEstimated { get; set; }
        public decimal YardsPumped { get; set; }
        public string EqSentSize { get; set; }
        public string EqMinSize { get; set; }
        public string EqMaxSize { get; set; }
        public string PaymentStatus { get; set; }
        /// <summary>
        /// Payment amounts are decimals, so sums and balances keep exact cents.
        /// </summary>
        public decimal PaymentTotal { get; set; }
        public decimal PaymentLineItems { get; set; }
        public decimal PaymentBalance { get; set; }
        public int MinutesOnJob { get; set; }
        public int MinutesTraveled { get; set; }


        /// <summary>
        /// Nullable, so a job can have no request site.
        /// </summary>
        public int? RequestSiteID { get; set; }
    }
}
