/*
 * Builds a bodiless authenticated request for one jobsite; e.g. jobsiteID 42 gives "jobsites/42",
 * the suffix the delete request also uses.
 */
using RapidServiceRequest.Common;

namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// One of the user's jobsites.
    /// </summary>
    public class JobsitesGetByIDRequest : AuthenticatedRemoteDataRequest
    {
        public JobsitesGetByIDRequest(int jobsiteID, ISessionProvider sessionProvider, int timeoutMilliseconds)
            : base(sessionProvider, $"jobsites/{jobsiteID}", null, timeoutMilliseconds)
        {
        }
    }
}
