using RapidServiceRequest.Common;
using RapidServiceRequest.Models;

namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// Checks the user's current password; sent without the token.
    /// </summary>
    public class VerifyPasswordRequest : AuthenticatedRemoteDataRequest
    {
        public VerifyPasswordRequest(User user, string password, ISessionProvider sessionProvider, int timeoutMilliseconds)
            : base(sessionProvider, "auth/password/verify", new { user.UserID, user.Username, Password = password }, timeoutMilliseconds)
        {
        }
    }
}
