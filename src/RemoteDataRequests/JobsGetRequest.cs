/*
 * Builds a bodiless request to the jobs suffix, reading the token from the session provider when
 * sent.
 */
using RapidServiceRequest.Common;

namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// All of the user's jobs.
    /// </summary>
    public class JobsGetRequest : AuthenticatedRemoteDataRequest
    {
        public JobsGetRequest(ISessionProvider sessionProvider, int timeoutMilliseconds)
            : base(sessionProvider, "jobs", null, timeoutMilliseconds)
        {
        }
    }
}
