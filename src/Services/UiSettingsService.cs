/*
 * Fetches UiSettingUniversalDataDto items by building a UiSettingsRequest from the caller's URL,
 * its parameters and the current selections, then sending it as an authenticated GET.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.Dto;
using RapidServiceRequest.Models;
using RapidServiceRequest.RemoteDataRequests;
using RapidServiceRequest.ViewModels.WorkRequests;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RapidServiceRequest.Services
{
    public class UiSettingsService : RemoteDataService
    {
        public async Task<List<UiSettingUniversalDataDto>> GetDataList(ISessionProvider sessionProvider, string url,
            string urlParams, ServiceClient serviceClient, User user, Jobsite jobsite, EquipmentSize equipment,
            List<WorkRequestField> fields = null)
        {
            var request = new UiSettingsRequest(sessionProvider, TimeoutMilliseconds, url, urlParams, serviceClient,
                user, jobsite, equipment, fields);
            // No network or a non-success status comes back as an exception from the base helper.
            return await SendAuthenticatedGetRequest<UiSettingsRequest, List<UiSettingUniversalDataDto>>(request);
        }
    }
}
