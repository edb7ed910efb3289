using RapidServiceRequest.Common;

namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// Says which client and contractor an activation code names; sent without the token.
    /// </summary>
    public class ValidateActivationCodeRequest : AuthenticatedRemoteDataRequest
    {
        public ValidateActivationCodeRequest(string activationCode, ISessionProvider sessionProvider, int timeoutMilliseconds)
            : base(sessionProvider, "serviceclients/activation-code/validate", new { ActivationCode = activationCode }, timeoutMilliseconds)
        {
        }
    }
}
