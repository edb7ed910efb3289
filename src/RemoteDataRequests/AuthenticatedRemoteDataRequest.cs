using RapidServiceRequest.Common;

namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// A request that can carry the signed-in user's token; the token is read from the session
    /// provider when the request is sent.
    /// </summary>
    public abstract class AuthenticatedRemoteDataRequest : RemoteDataRequest
    {
        private readonly ISessionProvider sessionProvider;

        protected AuthenticatedRemoteDataRequest(ISessionProvider sessionProvider, string endpointSuffix, object data, int timeoutMilliseconds)
            : base(endpointSuffix, data, timeoutMilliseconds)
        {
            this.sessionProvider = sessionProvider;
        }

        public string AuthenticationToken => sessionProvider.AuthenticationToken;
    }
}
