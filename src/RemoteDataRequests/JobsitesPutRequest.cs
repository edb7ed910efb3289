/*
 * Builds the request that saves one jobsite under the route jobsites/{jobsiteID}. The JSON body
 * carries the jobsite's address, parcel, position and verification fields, JobsiteType under the
 * name TypeID, and the mapLocation flag as MapLocation.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.Models;

namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// Saves a jobsite; with mapLocation the server places the new address and answers its coordinates.
    /// </summary>
    public class JobsitesPutRequest : AuthenticatedRemoteDataRequest
    {
        /// <summary>
        /// The body's JobsiteID comes from the jobsiteID argument, not from jobsite, so route and
        /// body always name the same jobsite. jobsite must not be null, because its properties are
        /// read while the body is built.
        /// </summary>
        public JobsitesPutRequest(int jobsiteID, Jobsite jobsite, bool mapLocation, ISessionProvider sessionProvider, int timeoutMilliseconds)
            : base(sessionProvider, $"jobsites/{jobsiteID}",
                new
                {
                    JobsiteID = jobsiteID, jobsite.JobsiteName, jobsite.JobsiteDescription, jobsite.Location, jobsite.City, jobsite.State,
                    jobsite.PostalCode, jobsite.Country, jobsite.ParcelNumber, jobsite.XStreet, jobsite.BldgLot, jobsite.IsPowerlinePresent,
                    jobsite.Latitude, jobsite.Longitude, jobsite.VerifyStatus, TypeID = jobsite.JobsiteType, MapLocation = mapLocation
                },
                timeoutMilliseconds)
        {
        }
    }
}
