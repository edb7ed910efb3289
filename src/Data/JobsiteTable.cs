/*
 * Sends each jobsite create, update, coordinate change and delete to the remote service first. The
 * local table is touched only after a non-error response. Create, update and coordinate changes
 * throw an Exception with the response MessageID on error. Delete returns the response so the
 * caller can check IsError.
 */
using System.Threading.Tasks;
using RapidServiceRequest.Common;
using RapidServiceRequest.Dto;
using RapidServiceRequest.Models;

namespace RapidServiceRequest.Data
{
    public class JobsiteTable : Table<Jobsite, JobsiteDto>
    {
        public JobsiteTable(AppData dataProvider, ISessionProvider sessionProvider) : base(dataProvider, sessionProvider)
        {
        }


        public async Task<Jobsite> InsertLocalAndRemote(Jobsite jobsite)
        {
            var response = await dataProvider.JobsitesRemoteService.Add(jobsite, sessionProvider);

            if (!response.IsError)
            {
                // The server response is copied into the jobsite before the local insert, so the
                // inserted row holds the server's values.
                jobsite.FromAddEditDto(response);
                InsertItemLocal(jobsite);
                // FromAddEditDto has already keyed the row by the server's ID; this repeats it.
                jobsite.ID = jobsite.JobsiteID = response.JobsiteID;
            }
            else
            {
                throw new System.Exception(response.MessageID);
            }

            return jobsite;
        }

        public async Task<Jobsite> UpdateLocalAndRemote(Jobsite jobsite, bool mapLocation)
        {
            var response = await dataProvider.JobsitesRemoteService.Update(jobsite.JobsiteID, jobsite, mapLocation, sessionProvider);

            if (!response.IsError)
            {
                // Coordinates come from the server only when mapLocation is true. Otherwise the
                // values sent are kept.
                if (mapLocation)
                {
                    jobsite.Latitude = response.Latitude;
                    jobsite.Longitude = response.Longitude;
                }

                UpdateItemLocal(jobsite);
            }
            else
            {
                throw new System.Exception(response.MessageID);
            }

            return jobsite;
        }

        public async Task<bool> UpdateCoordsAsync(Jobsite jobsite, decimal latitude, decimal longitude, byte verifyStatus)
        {
            // Returns true on success and never false. Errors throw before the local row is
            // touched.
            var baseDto = await dataProvider.JobsitesRemoteService.UpdateCoords(jobsite.JobsiteID, latitude, longitude, verifyStatus, sessionProvider);

            if (baseDto.IsError)
            {
                throw new System.Exception(baseDto.MessageID);
            }
            else
            {
                jobsite.Latitude = latitude;
                jobsite.Longitude = longitude;
                jobsite.VerifyStatus = verifyStatus;

                UpdateItemLocal(jobsite);
                return true;
            }
        }

        public async Task<LocationCoordinatesDto> GetLocationCoordinatesAsync(string location, string city, string state, string postalCode)
        {
            // A remote lookup only. Nothing is stored.
            return await dataProvider.JobsitesRemoteService.GetLocationCoordinates(location, city, state, postalCode, sessionProvider);
        }

        public async Task<BaseDto> DeleteAsync(Jobsite jobsite)
        {
            var baseDto = await dataProvider.JobsitesRemoteService.Delete(jobsite.JobsiteID, sessionProvider);

            // On error the local row is kept, and the caller gets the response with IsError set.
            if (!baseDto.IsError)
            {
                DeleteItemLocal(jobsite);
            }

            return baseDto;
        }
    }
}
