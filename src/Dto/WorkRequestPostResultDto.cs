/*
 * Holds a nullable job ID, job site ID and customer ID, plus a job name.
 */
namespace RapidServiceRequest.Dto
{
    public class WorkRequestPostResultDto : BaseDto
    {
        public int? JobID { get; set; }
        public int? JobSiteID { get; set; }
        public int? CustomerID { get; set; }
        public string JobName { get; set; }

    }
}
