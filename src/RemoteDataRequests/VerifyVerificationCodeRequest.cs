namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// Checks a verification code; the answer names the user whose password may be reset.
    /// </summary>
    public class VerifyVerificationCodeRequest : RemoteDataRequest
    {
        public VerifyVerificationCodeRequest(string username, string verificationCode, int timeoutMilliseconds)
            : base("auth/verification-code/verify", new { Username = username, VerificationCode = verificationCode }, timeoutMilliseconds)
        {
        }
    }
}
