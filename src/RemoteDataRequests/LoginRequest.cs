namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// Signs in with the form's credentials; the answer carries the session token.
    /// </summary>
    public class LoginRequest : RemoteDataRequest
    {
        public LoginRequest(string username, string password, int timeoutMilliseconds)
            : base("auth/login", new { Username = username, Password = password }, timeoutMilliseconds)
        {
        }
    }
}
