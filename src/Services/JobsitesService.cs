/*
 * Covers the jobsite lifecycle (list, single read, add, update, coordinate update, delete and type
 * list) plus a lookup of coordinates from address parts. Every method builds one request carrying
 * the session provider and the inherited TimeoutMilliseconds, then awaits one send. Add and Update
 * return an AddEditJobsiteDto, while the coordinate update and delete return only a BaseDto. Each
 * get passes false as the second argument of the authenticated get.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RapidServiceRequest.Common;
using RapidServiceRequest.Dto;
using RapidServiceRequest.Models;
using RapidServiceRequest.RemoteDataRequests;

namespace RapidServiceRequest.Services
{
    public class JobsitesService : RemoteDataService
    {
        public async Task<List<JobsiteDto>> Get(ISessionProvider sessionProvider)
        {
            var request = new JobsitesGetRequest(sessionProvider, TimeoutMilliseconds);

            return await SendAuthenticatedGetRequest<JobsitesGetRequest, List<JobsiteDto>>(request, false);
        }

        public async Task<JobsiteDto> GetByID(int jobsiteID, ISessionProvider sessionProvider)
        {
            var request = new JobsitesGetByIDRequest(jobsiteID, sessionProvider, TimeoutMilliseconds);

            return await SendAuthenticatedGetRequest<JobsitesGetByIDRequest, JobsiteDto>(request, false);
        }

        public async Task<AddEditJobsiteDto> Add(Jobsite jobsite, ISessionProvider sessionProvider)
        {
            var request = new JobsitesPostRequest(jobsite, sessionProvider, TimeoutMilliseconds);

            return await SendAuthenticatedPostRequest<JobsitesPostRequest, AddEditJobsiteDto>(request);
        }

        public async Task<AddEditJobsiteDto> Update(int jobsiteID, Jobsite jobsite, bool mapLocation, ISessionProvider sessionProvider)
        {
            // The jobsiteID is passed separately from the jobsite object, and mapLocation reaches
            // the request unchanged; this class does not reconcile the ID with the object.
            var request = new JobsitesPutRequest(jobsiteID, jobsite, mapLocation, sessionProvider, TimeoutMilliseconds);

            return await SendAuthenticatedPutRequest<JobsitesPutRequest, AddEditJobsiteDto>(request);
        }

        public async Task<BaseDto> UpdateCoords(int jobsiteID, decimal latitude, decimal longitude, byte verifyLocation, ISessionProvider sessionProvider)
        {
            // verifyLocation is a byte rather than a bool and is forwarded as given; latitude and
            // longitude stay decimal all the way into the request.
            var request = new JobsitesPutLocationRequest(jobsiteID, latitude, longitude, verifyLocation, sessionProvider, TimeoutMilliseconds);

            return await SendAuthenticatedPutRequest<JobsitesPutLocationRequest, BaseDto>(request);
        }

        public async Task<LocationCoordinatesDto> GetLocationCoordinates(string location, string city, string state, string postalCode, ISessionProvider sessionProvider)
        {
            var request = new GetLocationCoordinatesPostRequest(location, city, state, postalCode, sessionProvider, TimeoutMilliseconds);

            // Goes out through the plain post; the session provider is still handed to the request
            // object.
            return await SendPostRequest<GetLocationCoordinatesPostRequest, LocationCoordinatesDto>(request);
        }

        public async Task<BaseDto> Delete(int jobsiteID, ISessionProvider sessionProvider)
        {
            var request = new JobsitesDeleteRequest(jobsiteID, sessionProvider, TimeoutMilliseconds);

            return await SendAuthenticatedDeleteRequest<JobsitesDeleteRequest, BaseDto>(request);
        }

        public async Task<List<JobsiteTypeDto>> GetJobsiteTypes(ISessionProvider sessionProvider)
        {
            var request = new JobsiteTypesGetRequest(sessionProvider, TimeoutMilliseconds);

            return await SendAuthenticatedGetRequest<JobsiteTypesGetRequest, List<JobsiteTypeDto>>(request, false);
        }
    }
}
