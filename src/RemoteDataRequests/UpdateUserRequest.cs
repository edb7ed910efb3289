using RapidServiceRequest.Common;
using RapidServiceRequest.Models;

namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// Saves the user's name and contact details; the token is never part of the body.
    /// </summary>
    public class UpdateUserRequest : AuthenticatedRemoteDataRequest
    {
        public UpdateUserRequest(User user, ISessionProvider sessionProvider, int timeoutMilliseconds)
            : base(sessionProvider, $"users/{user.UserID}",
                new { user.UserID, user.FirstName, user.LastName, user.Email, user.Phone }, timeoutMilliseconds)
        {
        }
    }
}
