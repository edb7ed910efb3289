using Newtonsoft.Json.Linq;
using RapidServiceRequest.Common;

namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// Sends the changes of a work request the server has already received as job jobId.
    /// </summary>
    public class WorkRequestUpdateRequest : AuthenticatedRemoteDataRequest
    {
        public WorkRequestUpdateRequest(ISessionProvider sessionProvider, int timeoutMilliseconds, int clientId, int jobId, JObject data)
            : base(sessionProvider, $"clients/{clientId}/workrequests/{jobId}", data, timeoutMilliseconds)
        {
        }
    }
}
