/*
 * Records one status transition of a job: the new and previous status as IDs and strings, the
 * update date, the job name, the client and the user.
 */
using System;

namespace RapidServiceRequest.Dto
{
    public class JobStatusChangeDto
    {
        public int JobID { get; set; }
        public int StatusID { get; set; }
        public int PrevStatusID { get; set; }
        public string StatusStr { get; set; }
        public string PrevStatusStr { get; set; }
        /// <summary>
        /// Nullable, so a change can be stored without a date.
        /// </summary>
        public DateTime? UpdateDate { get; set; }
        public string JobName { get; set; }
        public int ClientID { get; set; }
        public int UserID { get; set; }
    }
}
