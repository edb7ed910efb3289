/*
 * Builds the request that confirms where a client's jobs at a jobsite are. The JSON body sent to
 * jobs/verify-location carries the client and contact person IDs with the jobsite's ID,
 * coordinates and street address.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.Models;

namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// Confirms the position of the client's jobs at the given jobsite.
    /// </summary>
    public class VerifyJobLocationRequest : AuthenticatedRemoteDataRequest
    {
        /// <summary>
        /// Country is not sent. jobsite must not be null, because its properties are read while the
        /// body is built.
        /// </summary>
        public VerifyJobLocationRequest(int clientID, int contactPersonID, Jobsite jobsite, ISessionProvider sessionProvider, int timeoutMilliseconds)
            : base(sessionProvider, "jobs/verify-location",
                new
                {
                    ClientID = clientID, ContactPersonID = contactPersonID, jobsite.JobsiteID, jobsite.Latitude, jobsite.Longitude,
                    jobsite.Location, jobsite.City, jobsite.State, jobsite.PostalCode
                },
                timeoutMilliseconds)
        {
        }
    }
}
