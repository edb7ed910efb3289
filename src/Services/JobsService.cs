/*
 * Reads and changes jobs for the current session. Each method wraps its arguments, the session
 * provider and the inherited TimeoutMilliseconds in one request object and awaits one
 * authenticated send from the base class. Reads go out as gets, the status change as a post and
 * the location check as a put.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RapidServiceRequest.Common;
using RapidServiceRequest.Dto;
using RapidServiceRequest.Models;
using RapidServiceRequest.RemoteDataRequests;

namespace RapidServiceRequest.Services
{
    public class JobsService : RemoteDataService
    {
        public async Task<List<JobDto>> Get(ISessionProvider sessionProvider)
        {
            var request = new JobsGetRequest(sessionProvider, TimeoutMilliseconds);

            return await SendAuthenticatedGetRequest<JobsGetRequest, List<JobDto>>(request, false);
        }

        public async Task<List<JobDto>> GetForJobsite(int jobsiteId, ISessionProvider sessionProvider)
        {
            var request = new JobsForJobsiteGetRequest(jobsiteId, sessionProvider, TimeoutMilliseconds);

            return await SendAuthenticatedGetRequest<JobsForJobsiteGetRequest, List<JobDto>>(request, false);
        }

        public async Task<BaseDto> UpdateJobStatus(Job job, int status, ISessionProvider sessionProvider)
        {
            // The status is a raw int passed to the request unchanged; this class checks no range.
            var request = new JobsUpdateStatusRequest(job, status, sessionProvider, TimeoutMilliseconds);

            return await SendAuthenticatedPostRequest<JobsUpdateStatusRequest, BaseDto>(request);
        }

        public async Task<BaseDto> VerifyJobLocation(int clientID, int contactPersonID, Jobsite jobsite, ISessionProvider sessionProvider)
        {
            // The client and contact person IDs go into the request alongside the jobsite object,
            // which is passed as given.
            var request = new VerifyJobLocationRequest(clientID, contactPersonID, jobsite, sessionProvider, TimeoutMilliseconds);

            return await SendAuthenticatedPutRequest<VerifyJobLocationRequest, BaseDto>(request);
        }
    }
}
