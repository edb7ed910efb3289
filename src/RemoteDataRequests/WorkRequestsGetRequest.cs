using RapidServiceRequest.Common;

namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// The user's work requests for one client, filtered by status.
    /// </summary>
    public class WorkRequestsGetRequest : AuthenticatedRemoteDataRequest
    {
        public WorkRequestsGetRequest(ISessionProvider sessionProvider, int timeoutMilliseconds, int clientId, WorkRequestApiFilterStatus status)
            : base(sessionProvider, $"clients/{clientId}/workrequests?status={status}", null, timeoutMilliseconds)
        {
        }
    }
}
