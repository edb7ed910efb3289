using RapidServiceRequest.Common;

namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// The user's jobs requested for one of the user's jobsites.
    /// </summary>
    public class JobsForJobsiteGetRequest : AuthenticatedRemoteDataRequest
    {
        public JobsForJobsiteGetRequest(int jobsiteId, ISessionProvider sessionProvider, int timeoutMilliseconds)
            : base(sessionProvider, $"jobsites/{jobsiteId}/jobs", null, timeoutMilliseconds)
        {
        }
    }
}
