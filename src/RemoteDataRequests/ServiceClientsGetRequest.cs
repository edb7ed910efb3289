using RapidServiceRequest.Common;

namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// All of the user's service client links, with their UI settings.
    /// </summary>
    public class ServiceClientsGetRequest : AuthenticatedRemoteDataRequest
    {
        public ServiceClientsGetRequest(ISessionProvider sessionProvider, int timeoutMilliseconds)
            : base(sessionProvider, "serviceclients", null, timeoutMilliseconds)
        {
        }
    }
}
