using System.Collections.Generic;
using System.Linq;
using RapidServiceRequest.Common;
using RapidServiceRequest.Dto;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Models;

namespace RapidServiceRequest.Data
{
    public class JobStatusChangeTable : Table<JobStatusChange, JobStatusChangeDto>
    {
        /// <summary>
        /// These status IDs get special handling in the merge: 1 marks a created job, and 999 marks
        /// an emergency job converted to a regular one.
        /// </summary>
        private const int createdStatusId = 1;
        private const int convertedStatusId = 999;

        public JobStatusChangeTable(AppData dataProvider, ISessionProvider sessionProvider) : base(dataProvider, sessionProvider)
        {
        }
        public List<JobStatusChange> GetAllLocalByUserID(int userID)
        {
            GetAllLocal(); 
            return GetAllLocal().Where(r => r.UserID == userID).ToList();
        }

        /// <summary>
        /// Runs three passes in order, and each pass reloads the local rows so it sees what the
        /// pass before it wrote. A status change counts as known only when client, user, job and
        /// status all match; plain statuses must also match on update date.
        /// </summary>
        public void MergeStatusChanges(List<JobStatusChangeDto> jobStatusChangeDtos, int userID)
        {
            List<JobStatusChange> localJobStatusChanges = GetAllLocal();

            //Insert new status changes received from server
            foreach (var dto in jobStatusChangeDtos.Where(r => r.StatusID != createdStatusId && r.StatusID != convertedStatusId))
            {
                // The UserID check is against the userID passed in, because the DTO's own user is
                // not compared.
                if (!localJobStatusChanges.Any(r => r.ClientID == dto.ClientID && r.UserID == userID && r.JobID == dto.JobID && r.StatusID == dto.StatusID && r.UpdateDate == dto.UpdateDate))
                {
                    InsertItemLocal(FromDto(dto));
                }
            }

            //Handle special case where an emergency job is converted to an regular one
            localJobStatusChanges = GetAllLocal();
            foreach (var dto in jobStatusChangeDtos.Where(r => r.StatusID == convertedStatusId))
            {
                // A conversion is applied only once per job. All of that user's local changes for
                // the job are removed, and only the conversion row is kept.
                if (!localJobStatusChanges.Any(r => r.ClientID == dto.ClientID && r.UserID == userID && r.JobID == dto.JobID && r.StatusID == convertedStatusId))
                {
                    //Delete all job status changes so we can update the job status
                    foreach (var localJobStatusChange in localJobStatusChanges.Where(r => r.ClientID == dto.ClientID && r.JobID == dto.JobID && r.UserID == userID ))
                    {
                        DeleteItemLocal(localJobStatusChange);
                    }
                    InsertItemLocal(FromDto(dto));
                }
            }

            //Handle special case where an regular job is converted to an emergency one
            localJobStatusChanges = GetAllLocal();
            foreach (var dto in jobStatusChangeDtos.Where(r => r.StatusID == createdStatusId))
            {
                // A created status is never inserted here. It only trims that user's changes for
                // the job dated before it, which leaves the newer history.
                if (!localJobStatusChanges.Any(r => r.ClientID == dto.ClientID && r.UserID == userID && r.JobID == dto.JobID && r.StatusID == createdStatusId))
                {
                    //Delete older job status changes here as well, but only older ones since the job was created with the server
                    foreach (var localJobStatusChange in localJobStatusChanges.Where(r => r.ClientID == dto.ClientID && r.JobID == dto.JobID && r.UserID == userID && ( r.UpdateDate < dto.UpdateDate )))
                    {
                        DeleteItemLocal(localJobStatusChange);
                    }
                }
            }
        }

        public void DeleteForUserAndServiceClientLocal(int userID, int clientID)
        {
            var jobStatusChanges = Table.Where(r => r.UserID == userID && r.ClientID == clientID);
            DeleteItemsLocal(jobStatusChanges);
        }
    }
}
