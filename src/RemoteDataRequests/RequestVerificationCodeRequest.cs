namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// Asks for a verification code to be sent to the user, for a password reset.
    /// </summary>
    public class RequestVerificationCodeRequest : RemoteDataRequest
    {
        public RequestVerificationCodeRequest(string username, int timeoutMilliseconds)
            : base("auth/verification-code", new { Username = username }, timeoutMilliseconds)
        {
        }
    }
}
