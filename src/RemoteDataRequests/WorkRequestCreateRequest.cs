using Newtonsoft.Json.Linq;
using RapidServiceRequest.Common;

namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// Sends a new work request; the answer's JobID is the job it became.
    /// </summary>
    public class WorkRequestCreateRequest : AuthenticatedRemoteDataRequest
    {
        public WorkRequestCreateRequest(ISessionProvider sessionProvider, int timeoutMilliseconds, int clientId, JObject data)
            : base(sessionProvider, $"clients/{clientId}/workrequests", data, timeoutMilliseconds)
        {
        }
    }
}
