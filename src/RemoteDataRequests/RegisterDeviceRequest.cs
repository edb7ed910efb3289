using RapidServiceRequest.Common;

namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// Adds this device's push token to the user.
    /// </summary>
    public class RegisterDeviceRequest : AuthenticatedRemoteDataRequest
    {
        public RegisterDeviceRequest(int userID, string token, ISessionProvider sessionProvider, int timeoutMilliseconds)
            : base(sessionProvider, $"users/{userID}/devices", new { UserID = userID, Token = token }, timeoutMilliseconds)
        {
        }
    }
}
