/*
 * Builds a bodiless authenticated request to the jobsite-types suffix, reading the token from the
 * session provider when sent.
 */
using RapidServiceRequest.Common;

namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// All jobsite types.
    /// </summary>
    public class JobsiteTypesGetRequest : AuthenticatedRemoteDataRequest
    {
        public JobsiteTypesGetRequest(ISessionProvider sessionProvider, int timeoutMilliseconds)
            : base(sessionProvider, "jobsite-types", null, timeoutMilliseconds)
        {
        }
    }
}
