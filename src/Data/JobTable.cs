/*
 * Keeps the local Job rows in step with the remote jobs service. The full merges split stored and
 * received IDs through Changesets into Delete, Update and New groups, then delete, update or
 * insert rows to match. The jobsite merge handles its Delete group differently: it clears the
 * jobsite tag and keeps the row. LocalJobsiteID records which jobsite request brought a job in.
 * Every merge carries the stored value over when a received copy lacks one. A per-jobsite
 * timestamp lets callers skip a refetch for ten minutes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RapidServiceRequest.Common;
using RapidServiceRequest.Dto;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Models;

namespace RapidServiceRequest.Data
{
    public class JobTable : TableLongId<Job, JobDto>
    {
        private const int jobsiteRequestSyncTimeoutMinutes = 10;
        /// <summary>
        /// Maps a jobsite ID to the local time of its last completed LoadRemoteForJobsite. The
        /// dictionary is only held in memory, so a new JobTable treats every jobsite as stale.
        /// </summary>
        private readonly ConcurrentDictionary<int, DateTime> lastJobsiteRequestSync = new ConcurrentDictionary<int, DateTime>();

        public JobTable(AppData dataProvider, ISessionProvider sessionProvider) : base(dataProvider, sessionProvider)
        {
        }

        public async Task LoadLocalByRemote()
        {
            // Runs the full merge before asking WorkRequestSyncTable to drop its received,
            // processed records.
            MergeReceivedRecords(await dataProvider.JobsRemoteService.Get(sessionProvider));

            dataProvider.WorkRequestSyncTable.RemoveReceivedProcessedRecords();
        }

        public void DeleteForServiceClientLocal(int clientID, int contractorID)
        {
            // A job is deleted only when both its client and its contractor match.
            var jobsToRemove = Table.Where(r => r.ClientID == clientID && r.ContractorID == contractorID);
            DeleteItemsLocal(jobsToRemove);
        }
        public bool IsCacheFresh( int jobsiteId)
        {
            var now = DateTime.Now;
            var last = DateTime.MinValue;

            if (lastJobsiteRequestSync.TryGetValue(jobsiteId, out last))
            {
                // Example: if a jobsite was synced at 10:00, a check at 10:09 is 9 minutes old and
                // returns true. A check at 10:11 returns false. A jobsite never synced also
                // returns false.
                return (now - last).TotalMinutes <= jobsiteRequestSyncTimeoutMinutes;
            }

            return false;
        }
        public async Task<List<Job>> LoadRemoteForJobsite(int jobsiteId)
        {
            // The FromDto overload tags each received job with this jobsite before the merge.
            List<Job> receivedJobs = (await dataProvider.JobsRemoteService.GetForJobsite(jobsiteId, sessionProvider))
                .Select(p => FromDto(p, jobsiteId))
                .ToList();

            MergeJobsForJobsite(receivedJobs, jobsiteId);

            // The timestamp is written only after the fetch and the merge finish. If either
            // throws, the jobsite stays stale and the next freshness check fails.
            lastJobsiteRequestSync.AddOrUpdate(jobsiteId, DateTime.Now, (key, value) => DateTime.Now);

            return receivedJobs;
        }

        public async Task UpdateStatusLocalAndRemote(Job job, int status, string statusStr)
        {
            // The server is called first. The job object and its row change only after a non-error
            // response. On error, the exception carries MessageID and the job is left as it was.
            var response = await dataProvider.JobsRemoteService.UpdateJobStatus(job, status, sessionProvider);

            if (!response.IsError)
            {
                job.JobStatus = statusStr;
                // The confirm time comes from the device's UTC clock, not from the server
                // response.
                job.ConfirmTimeUtc = DateTime.UtcNow;
                UpdateItemLocal(job);
            }
            else
            {
                throw new Exception(response.MessageID);
            }
        }

        public List<Job> GetAllLocalForJobsite(int jobsiteId)
        {
            return Table.Where(p => p.LocalJobsiteID == jobsiteId).ToList();
        }

        public List<Job> GetAllLocalForPartnerJobsite(int jobsiteId)
        {
            // Matches the server's JobsiteID instead of LocalJobsiteID. It can include jobs that
            // were never fetched through this jobsite's request.
            return Table.Where(p => p.JobsiteID == jobsiteId).ToList();
        }

        public List<Job> GetAllLocalForJobsiteMerge(int jobsiteId, HashSet<long> receivedIds)
        {
            // Also includes any stored job whose ID was just received, even if it is tagged to
            // another jobsite. The merge then treats that job as an update, not a second insert.
            return Table.Where(p => p.LocalJobsiteID == jobsiteId || receivedIds.Contains(p.ID)).ToList();
        }

        public override void MergeConvertedRecords(List<Job> receivedRecords)
        {
            // A null list leaves the table untouched. An empty list is still passed on to
            // Changesets.
            if (receivedRecords == null)
            {
                return;
            }

            var storedRecords = GetAllLocal();
            var storedRecordsIds = storedRecords.Select(p => p.ID).ToHashSet();
            var receivedRecordsIds = receivedRecords.Select(p => p.ID).ToHashSet();
            var changeSet = Changesets<long>.Get(storedRecordsIds, receivedRecordsIds);

            foreach (var id in changeSet.Delete)
            {
                var item = storedRecords.FirstOrDefault(p => p.ID == id);
                DeleteItemLocal(item);
            }

            foreach (var id in changeSet.Update)
            {
                var item = storedRecords.FirstOrDefault(p => p.ID == id);
                var newItem = receivedRecords.FirstOrDefault(p => p.ID == id);

                // A received copy with no LocalJobsiteID inherits the stored one. Example: stored
                // 7, received null, saved as 7.
                if (!newItem.LocalJobsiteID.HasValue)
                {
                    newItem.LocalJobsiteID = item.LocalJobsiteID;
                }

                UpdateItemLocal(newItem);
            }

            foreach (var id in changeSet.New)
            {
                var item = receivedRecords.FirstOrDefault(p => p.ID == id);
                InsertItemLocal(item);
            }
        }

        public override void MergeReceivedRecords(List<JobDto> receivedRecords)
        {
            if (receivedRecords == null)
            {
                return;
            }

            var storedRecords = GetAllLocal();
            // This query is deferred. Each FirstOrDefault below runs FromDto again and returns a
            // fresh Job, and every loop pass works only on the object it fetched.
            var receivedEntities = receivedRecords.Select(p => FromDto(p));
            var storedRecordsIds = storedRecords.Select(p => p.ID).ToHashSet();
            var receivedRecordsIds = receivedEntities.Select(p => p.ID).ToHashSet();
            var changeSet = Changesets<long>.Get(storedRecordsIds, receivedRecordsIds);

            foreach (var id in changeSet.Delete)
            {
                var item = storedRecords.FirstOrDefault(p => p.ID == id);
                DeleteItemLocal(item);
            }

            foreach (var id in changeSet.Update)
            {
                var item = storedRecords.FirstOrDefault(p => p.ID == id);
                var newItem = receivedEntities.FirstOrDefault(p => p.ID == id);

                if (!newItem.LocalJobsiteID.HasValue)
                {
                    newItem.LocalJobsiteID = item.LocalJobsiteID;
                }

                UpdateItemLocal(newItem);
            }

            foreach (var id in changeSet.New)
            {
                var item = receivedEntities.FirstOrDefault(p => p.ID == id);
                InsertItemLocal(item);
            }
        }

        /// <summary>
        /// Merges one jobsite's fetch without deleting rows. Jobs in the Delete group stay in the
        /// table, and only their jobsite tag is cleared.
        /// </summary>
        public void MergeJobsForJobsite(List<Job> receivedRecords, int jobsiteId)
        {
            if (receivedRecords == null)
            {
                return;
            }

            var receivedRecordsIds = receivedRecords.Select(p => p.ID).ToHashSet();
            var storedJobs = GetAllLocalForJobsiteMerge(jobsiteId, receivedRecordsIds);
            var storedRecordsIds = storedJobs.Select(p => p.ID).ToHashSet();
            var changeSet = Changesets<long>.Get(storedRecordsIds, receivedRecordsIds);

            foreach (var id in changeSet.Delete)
            {
                var item = storedJobs.FirstOrDefault(p => p.ID == id);
                // The row is saved with a null LocalJobsiteID. It no longer appears in
                // GetAllLocalForJobsite for any jobsite.
                item.LocalJobsiteID = null;
                UpdateItemLocal(item);
            }

            foreach (var id in changeSet.Update)
            {
                var item = storedJobs.FirstOrDefault(p => p.ID == id);
                var newItem = receivedRecords.FirstOrDefault(p => p.ID == id);

                // Jobs coming from LoadRemoteForJobsite already carry the tag. This branch matters
                // only for callers that pass untagged jobs.
                if (!newItem.LocalJobsiteID.HasValue)
                {
                    newItem.LocalJobsiteID = item.LocalJobsiteID;
                }

                UpdateItemLocal(newItem);
            }

            foreach (var id in changeSet.New)
            {
                var item = receivedRecords.FirstOrDefault(p => p.ID == id);
                // Newly received jobs are stamped with the requested jobsite before insert.
                item.LocalJobsiteID = jobsiteId;
                InsertItemLocal(item);
            }
        }

        public async Task<BaseDto> VerifyJobLocation(int clientID, int contactPersonID, Jobsite jobsite)
        {
            // Only calls the remote service. Nothing local changes here.
            return await dataProvider.JobsRemoteService.VerifyJobLocation(clientID, contactPersonID, jobsite, sessionProvider);
        }

        public void UpdateLocalJobLocationToVerified(int clientID, int jobsiteID, decimal? latitude = null, decimal? longitude = null)
        {
            // Matches on the server's JobsiteID, not LocalJobsiteID.
            var jobs = GetAllLocal()
                .Where(r => r.ClientID == clientID && r.JobsiteID == jobsiteID);

            foreach (var job in jobs)
            {
                job.VerifyStatus = (int)VerifyStatus.Verified;
                job.IsVerifyRequested = false;

                // Coordinates are replaced only when both values are given. A latitude without a
                // longitude is ignored.
                if (latitude != null && longitude != null)
                {
                    job.Latitude = latitude.Value;
                    job.Longitude = longitude.Value;
                }
            }

            // The query is lazy, but it runs over the same loaded list, so it yields the instances
            // changed in the loop and this call saves them.
            UpdateItemsLocal(jobs);
        }

        /// <summary>
        /// The overload LoadRemoteForJobsite uses to tag each job with the jobsite it was fetched
        /// for.
        /// </summary>
        protected Job FromDto(JobDto dto, int jobsiteId)
        {
            var job = FromDto(dto);
            job.LocalJobsiteID = jobsiteId;

            return job;
        }
    }
}
