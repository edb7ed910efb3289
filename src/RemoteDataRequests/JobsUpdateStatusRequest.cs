/*
 * Builds a status change for one job: the path takes ClientID and PourID, and the body repeats
 * them with ContractorID and the new status number.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.Models;

namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// Changes a job's status, e.g. to Confirmed.
    /// </summary>
    public class JobsUpdateStatusRequest : AuthenticatedRemoteDataRequest
    {
        public JobsUpdateStatusRequest(Job job, int status, ISessionProvider sessionProvider, int timeoutMilliseconds)
            : base(sessionProvider, $"jobs/{job.ClientID}/{job.PourID}/status",
                new { job.ClientID, job.ContractorID, job.PourID, Status = status }, timeoutMilliseconds)
        {
        }
    }
}
