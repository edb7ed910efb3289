/*
 * Filter for requesting work requests from the API: all, current or past.
 */
namespace RapidServiceRequest.RemoteDataRequests
{
    public enum WorkRequestApiFilterStatus
    {
        All = 0,
        Current,
        Past
    }
}
