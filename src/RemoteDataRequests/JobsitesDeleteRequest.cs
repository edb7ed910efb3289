/*
 * Builds a bodiless request for jobsites/{id}, the same suffix JobsitesGetByIDRequest uses, so the
 * suffix alone does not tell them apart.
 */
using RapidServiceRequest.Common;

namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// Deletes one of the user's jobsites.
    /// </summary>
    public class JobsitesDeleteRequest : AuthenticatedRemoteDataRequest
    {
        public JobsitesDeleteRequest(int jobsiteID, ISessionProvider sessionProvider, int timeoutMilliseconds)
            : base(sessionProvider, $"jobsites/{jobsiteID}", null, timeoutMilliseconds)
        {
        }
    }
}
