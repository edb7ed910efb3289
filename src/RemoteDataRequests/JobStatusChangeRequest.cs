namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// The status changes of the jobs the user can see.
    /// </summary>
    public class JobStatusChangeRequest : RemoteDataRequest
    {
        public JobStatusChangeRequest(int userID, int timeoutMilliseconds)
            : base($"users/{userID}/job-status-changes", null, timeoutMilliseconds)
        {
        }
    }
}
