/*
 * Builds a bodiless authenticated request to the plain jobsites suffix, the same one
 * JobsitesPostRequest sends its body to.
 */
using RapidServiceRequest.Common;

namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// All of the user's jobsites.
    /// </summary>
    public class JobsitesGetRequest : AuthenticatedRemoteDataRequest
    {
        public JobsitesGetRequest(ISessionProvider sessionProvider, int timeoutMilliseconds)
            : base(sessionProvider, "jobsites", null, timeoutMilliseconds)
        {
        }
    }
}
