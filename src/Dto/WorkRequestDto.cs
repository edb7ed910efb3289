/*
 * Carries one work request record as plain settable properties. The IDs, EstimatedVolume,
 * IsPowerLinePresent and IsProcessed are nullable, so an absent value stays null instead of
 * becoming 0 or false. Dates, times, sizes and EstimatedHours are held as unparsed strings.
 */
namespace RapidServiceRequest.Dto
{
    public class WorkRequestDto
    {
        public int? JobID { get; set; }
        public string JobDate { get; set; }
        public string JobTime { get; set; }
        public string JobStatus { get; set; }
        public string JobType { get; set; }
        public string JobPhone { get; set; }
        public int? CustomerID { get; set; }
        public string CustomerName { get; set; }
        public int? JobsiteID { get; set; }
        public string Jobsite { get; set; }
        public int? RegionID { get; set; }
        public string DispatchLocation { get; set; }
        public string PONumber { get; set; }
        public string SizeRequested { get; set; }
        public string MaxSize { get; set; }
        public string SizeSent { get; set; }
        public string EquipmentUnitID { get; set; }
        public string JobCrew { get; set; }
        /// <summary>
        /// A numeric volume, unlike EstimatedHours, which is kept as text.
        /// </summary>
        public double? EstimatedVolume { get; set; }
        public string MaterialSupplier { get; set; }
        public string EstimatedHours { get; set; }
        public bool? IsPowerLinePresent { get; set; }
        public string ExtraSystems { get; set; }
        public string JobNotes { get; set; }
        public string Caller { get; set; }
        /// <summary>
        /// A null value means the processed state is unset, which is distinct from false.
        /// </summary>
        public bool? IsProcessed { get; set; }
    }
}
