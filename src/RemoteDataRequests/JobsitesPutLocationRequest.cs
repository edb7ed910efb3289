using RapidServiceRequest.Common;

namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// Sets a jobsite's coordinates and whether they are verified (1) or not (0).
    /// </summary>
    public class JobsitesPutLocationRequest : AuthenticatedRemoteDataRequest
    {
        public JobsitesPutLocationRequest(int jobsiteID, decimal latitude, decimal longitude, byte verifyLocation, ISessionProvider sessionProvider, int timeoutMilliseconds)
            : base(sessionProvider, $"jobsites/{jobsiteID}/location",
                new { JobsiteID = jobsiteID, Latitude = latitude, Longitude = longitude, VerifyStatus = verifyLocation }, timeoutMilliseconds)
        {
        }
    }
}
