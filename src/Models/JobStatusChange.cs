using System;
using RapidServiceRequest.Data;
using RapidServiceRequest.Dto;
using SQLite;

namespace RapidServiceRequest.Models
{
    /// <summary>
    /// One entry of a job's status history as received for a user. IsHidden is kept only on the
    /// device.
    /// </summary>
    [Table("job_status_change")]
    public class JobStatusChange : IID, IFromDto<JobStatusChange, JobStatusChangeDto>
    {
        [Column("id"), PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        [Column("user_id")]
        public int UserID { get; set; }
        [Column("client_id")]
        public int ClientID { get; set; }
        [Column("job_id")]
        public int JobID { get; set; }
        [Column("job_name")]
        public string JobName { get; set; }
        [Column("status_id")]
        public int StatusID { get; set; }
        [Column("status_str")]
        public string StatusStr { get; set; }
        [Column("prev_status_id")]
        public int PrevStatusID { get; set; }
        [Column("prev_status_str")]
        public string PrevStatusStr { get; set; }
        /// <summary>
        /// UTC time of the change, as the server sends it.
        /// </summary>
        [Column("update_date")]
        public DateTime? UpdateDate { get; set; }
        [Column("is_hidden")]
        public bool IsHidden { get; set; }

        /// <summary>
        /// Age of the change in whole minutes, hours or days, e.g. "5m", "3h", "2d".
        /// </summary>
        [Ignore]
        public string TimeAgo
        {
            get
            {
                if (UpdateDate == null)
                {
                    return "";
                }

                var age = DateTime.UtcNow - UpdateDate.Value;
                return age.TotalHours < 1 ? $"{Math.Max(0, (int)age.TotalMinutes)}m" : age.TotalDays < 1 ? $"{(int)age.TotalHours}h" : $"{(int)age.TotalDays}d";
            }
        }

        public JobStatusChange CreateFromDto(JobStatusChangeDto dto)
        {
            UserID = dto.UserID;
            ClientID = dto.ClientID;
            JobID = dto.JobID;
            JobName = dto.JobName;
            StatusID = dto.StatusID;
            StatusStr = dto.StatusStr;
            PrevStatusID = dto.PrevStatusID;
            PrevStatusStr = dto.PrevStatusStr;
            UpdateDate = dto.UpdateDate;

            return this;
        }
    }
}
