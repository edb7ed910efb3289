using RapidServiceRequest.Common;

namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// Removes the user's link to a service client under a contractor.
    /// </summary>
    public class ServiceClientsDeleteRequest : AuthenticatedRemoteDataRequest
    {
        public ServiceClientsDeleteRequest(int serviceClientID, int contractorID, ISessionProvider sessionProvider, int timeoutMilliseconds)
            : base(sessionProvider, $"serviceclients/{serviceClientID}/{contractorID}", null, timeoutMilliseconds)
        {
        }
    }
}
