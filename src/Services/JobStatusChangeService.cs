/*
 * Fetches the job status changes for one user by wrapping the user ID in a request and sending it
 * through the inherited unauthenticated get with the shared timeout.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RapidServiceRequest.Dto;
using RapidServiceRequest.RemoteDataRequests;

namespace RapidServiceRequest.Services
{
    public class JobStatusChangeService : RemoteDataService
    {
        public async Task<List<JobStatusChangeDto>> Get(int userID)
        {
            var request = new JobStatusChangeRequest(userID, TimeoutMilliseconds);

            return await SendGetRequest<JobStatusChangeRequest, List<JobStatusChangeDto>>(request);
        }
    }
}
