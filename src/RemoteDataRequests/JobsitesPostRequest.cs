/*
 * Builds a request that posts a jobsite's fields to the jobsites suffix, the same suffix the list
 * request reads.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.Models;

namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// Adds a jobsite; the answer holds the stored jobsite with its new ID.
    /// </summary>
    public class JobsitesPostRequest : AuthenticatedRemoteDataRequest
    {
        /// <summary>
        /// The body is an anonymous object, so its field names follow the Jobsite properties.
        /// JobsiteType is the one field renamed, to TypeID, the server's name for that ID.
        /// </summary>
        public JobsitesPostRequest(Jobsite jobsite, ISessionProvider sessionProvider, int timeoutMilliseconds)
            : base(sessionProvider, "jobsites",
                new
                {
                    jobsite.JobsiteID, jobsite.JobsiteName, jobsite.JobsiteDescription, jobsite.Location, jobsite.City, jobsite.State,
                    jobsite.PostalCode, jobsite.Country, jobsite.ParcelNumber, jobsite.XStreet, jobsite.BldgLot, jobsite.IsPowerlinePresent,
                    jobsite.Latitude, jobsite.Longitude, jobsite.VerifyStatus, TypeID = jobsite.JobsiteType
                },
                timeoutMilliseconds)
        {
        }
    }
}
