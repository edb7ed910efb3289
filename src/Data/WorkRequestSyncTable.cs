/*
 * Manages locally stored work requests and their LocalStatus sync state. InsertOrUpdateItemRemote
 * sends one request to the work-requests service and saves the outcome into that status. The other
 * methods prune the local table: requests whose JobDate is seven or more days before today,
 * successfully sent requests whose received ID matches a PourID in the local job table, and all
 * requests for one service client and contractor pair.
 */
namespace RapidServiceRequest.Data
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using RapidServiceRequest.Common;
    using RapidServiceRequest.Dto;
    using RapidServiceRequest.Extensions;
    using RapidServiceRequest.Models;
    using RapidServiceRequest.Services;

    public class WorkRequestSyncTable : BaseTable<WorkRequestSync>
    {
        public WorkRequestSyncTable(AppData dataProvider, ISessionProvider sessionProvider)
            : base(dataProvider, sessionProvider)
        {
        }

        public List<WorkRequestSync> GetAllInStatus(int status)
        {
            // Matches LocalStatus exactly, so pass one of the WorkRequestSyncStatus values.
            return Table.Where(p => p.LocalStatus == status).ToList();
        }

        /// <summary>
        /// Creates the request remotely when it has no received ID yet, otherwise updates it. Every
        /// path leaves LocalStatus persisted: Resend when offline, SendSuccess on success, SendError
        /// on a service error or exception.
        /// </summary>
        public async Task<WorkRequestPostResultDto> InsertOrUpdateItemRemote(WorkRequestSync record, List<UiSetting> uiSettings)
        {
            if (!dataProvider.WorkRequestsRemoteService.IsConnected)
            {
                // The status is saved before the exception is thrown, so the record stays marked
                // for resend whatever the caller does with the exception.
                record.LocalStatus = WorkRequestSyncStatus.Resend;
                UpdateItemLocal(record);
                throw new NoNetworkConnectionException();
            }

            try
            {
                WorkRequestPostResultDto resultDto;

                // A received ID is stored only after a successful send, so its absence means the
                // request is created rather than updated.
                if (record.LocalReceivedID.HasValue == false)
                {
                    resultDto = await dataProvider.WorkRequestsRemoteService.Create(sessionProvider, record.LocalServiceClientID, record, uiSettings);
                }
                else
                {
                    resultDto = await dataProvider.WorkRequestsRemoteService.Update(sessionProvider, record.LocalServiceClientID, record, uiSettings);
                }

                if (resultDto.IsError == false)
                {
                    // The server's JobID becomes the received ID. Later sends use it to choose
                    // Update, and RemoveReceivedProcessedRecords matches it against job PourIDs.
                    record.LocalReceivedID = resultDto.JobID;
                    record.LocalStatus = WorkRequestSyncStatus.SendSuccess;
                    UpdateItemLocal(record);
                }
                else
                {
                    record.LocalStatus = WorkRequestSyncStatus.SendError;
                    UpdateItemLocal(record);
                }

                return resultDto;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex?.Message);
                record.LocalStatus = WorkRequestSyncStatus.SendError;
                UpdateItemLocal(record);
                // The exception still reaches the caller after the SendError status has been
                // saved.
                throw ex;
            }
        }

        public void RemoveExpiredRecords()
        {
            // Today's local date at midnight. The job date is converted from UTC to local time
            // before it is compared.
            var now = DateTime.Now.Date;

            foreach (var item in GetAllLocal())
            {
                // JobDate is read by name. Records with no value or an unparsable one are kept.
                object jobDateObj = item.GetValue("JobDate");
                if(jobDateObj != null && DateTime.TryParse(jobDateObj.ToString(), out DateTime jobDate))
                {
                    jobDate = DateTimeUtil.UtcToLocal(jobDate);

                    // Example: with now at midnight of day 10, a job at midnight of day 3 is 7.0
                    // days old and is deleted, while a job at noon of day 3 is 6.5 days old and is
                    // kept.
                    if((now - jobDate).TotalDays >= 7)
                    {
                        DeleteItemLocal(item);
                    }
                }
            }
        }

        public void RemoveReceivedProcessedRecords()
        {
            var jobs = dataProvider.JobTable.GetAllLocal();
            // Collects the distinct positive PourIDs of local jobs. The HashSet keeps each
            // membership test below constant-time.
            var receivedIds = jobs.Select(p => p.PourID).Where(p => p > 0).Distinct().ToHashSet();

            // ToList runs the table query before any delete, so rows are not removed while the
            // query is still being read. Only SendSuccess rows with a received ID are considered.
            foreach (WorkRequestSync item in Table.Where(p => p.LocalReceivedID != null && p.LocalStatus == WorkRequestSyncStatus.SendSuccess).ToList().Where(p => receivedIds.Contains(p.LocalReceivedID.Value)))
            {
                DeleteItemLocal(item);
            }
        }

        public void DeleteForServiceClientLocal(int localServiceClientID, int localServiceClientContractorID)
        {
            // Both IDs must match, so requests for the same service client under another
            // contractor are kept.
            var items = Table.Where(p => p.LocalServiceClientID == localServiceClientID && p.LocalServiceClientContractorID == localServiceClientContractorID);

            foreach (WorkRequestSync item in items)
            {
                DeleteItemLocal(item);
            }
        }

        public List<WorkRequestSync> GetForJobsite(int jobsiteId)
        {
            // Only Draft and SendError requests are returned, i.e. those still editable or awaiting
            // resubmission.
            return Table.Where(p => p.LocalJobsiteID != null && p.LocalJobsiteID == jobsiteId && (p.LocalStatus == WorkRequestSyncStatus.Draft || p.LocalStatus == WorkRequestSyncStatus.SendError)).ToList();
        }
    }
}
