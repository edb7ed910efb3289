using RapidServiceRequest.Common;

namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// Links the service client an activation code names; the answer is the full list of links.
    /// </summary>
    public class ServiceClientsPostRequest : AuthenticatedRemoteDataRequest
    {
        public ServiceClientsPostRequest(string activationCode, ISessionProvider sessionProvider, int timeoutMilliseconds)
            : base(sessionProvider, "serviceclients", new { ActivationCode = activationCode }, timeoutMilliseconds)
        {
        }
    }
}
