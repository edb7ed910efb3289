namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// Creates a user account; the app signs in with the same credentials afterwards.
    /// </summary>
    public class SignupUserRequest : RemoteDataRequest
    {
        public SignupUserRequest(string username, string password, string firstName, string lastName, string email, string phone, string company, int timeoutMilliseconds)
            : base("auth/signup",
                new { Username = username, Password = password, FirstName = firstName, LastName = lastName, Email = email, Phone = phone, Company = company },
                timeoutMilliseconds)
        {
        }
    }
}
