namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// Sets a new password for the user.
    /// </summary>
    public class UpdatePasswordRequest : RemoteDataRequest
    {
        public UpdatePasswordRequest(int userID, string password, int timeoutMilliseconds)
            : base("auth/password", new { UserID = userID, Password = password }, timeoutMilliseconds)
        {
        }
    }
}
