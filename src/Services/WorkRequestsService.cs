/*
 * Reads and writes work requests through the authenticated helpers of RemoteDataService. Create
 * and Update first flatten a WorkRequestSync into a JObject keyed by each active UI setting's
 * APIMapping, then post it. Update also targets the record by its LocalReceivedID. The date and
 * time fields are merged into one DateTime before sending.
 */
using Newtonsoft.Json.Linq;
using RapidServiceRequest.Common;
using RapidServiceRequest.Dto;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Models;
using RapidServiceRequest.RemoteDataRequests;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RapidServiceRequest.Services
{
    public class WorkRequestsService : RemoteDataService
    {
        public async Task<List<WorkRequestDto>> Get(ISessionProvider sessionProvider, int clientId)
        {
            // Always requests work requests of every status, using WorkRequestApiFilterStatus.All.
            var request = new WorkRequestsGetRequest(sessionProvider, TimeoutMilliseconds, clientId, WorkRequestApiFilterStatus.All);
            return await SendAuthenticatedGetRequest<WorkRequestsGetRequest, List<WorkRequestDto>>(request);
        }

        public async Task<WorkRequestPostResultDto> Create(ISessionProvider sessionProvider, int clientId, WorkRequestSync data, List<UiSetting> uiSettings)
        {
            var dtoObject = CreateDtoObject(data, uiSettings);
            var request = new WorkRequestCreateRequest(sessionProvider, TimeoutMilliseconds, clientId, dtoObject);
            return await SendAuthenticatedPostRequest<WorkRequestCreateRequest, WorkRequestPostResultDto>(request);
        }

        public async Task<WorkRequestPostResultDto> Update(ISessionProvider sessionProvider, int clientId, WorkRequestSync data, List<UiSetting> uiSettings)
        {
            var dtoObject = CreateDtoObject(data, uiSettings); 
            // A missing LocalReceivedID becomes 0.
            var request = new WorkRequestUpdateRequest(sessionProvider, TimeoutMilliseconds, clientId, data.LocalReceivedID.GetValueOrDefault(), dtoObject);
            return await SendAuthenticatedPostRequest<WorkRequestUpdateRequest, WorkRequestPostResultDto>(request);
        }

        private JObject CreateDtoObject(WorkRequestSync data, List<UiSetting> uiSettings)
        {
            var dateAndTime = CreateDateAndTime(data);
            var dtoObject = new JObject();

            try
            {
                foreach (var setting in uiSettings)
                {
                    // Inactive settings and settings with no API mapping add no property.
                    if (setting.IsInactive || setting.APIMapping.IsNullOrWhitespace()) continue;

                    var valueToSend = data.GetValue(setting);

                    // When a combined value exists, both the JobDate and JobTime keys carry the
                    // same DateTime; otherwise each keeps its own value.
                    if (setting.APIMapping == "JobDate" || setting.APIMapping == "JobTime")
                    {
                        if (dateAndTime != null) valueToSend = dateAndTime;
                    }

                    // Null values are still sent, as explicit JSON nulls.
                    if (valueToSend == null)
                    {
                        dtoObject.Add(setting.APIMapping, null);
                    }
                    else
                    {
                        // Booleans are sent as 1 or 0.
                        if (valueToSend is bool)
                            valueToSend = (bool)valueToSend ? 1 : 0;

                        var token = JToken.FromObject(valueToSend);
                        // JObject.Add throws ArgumentException if two settings share an
                        // APIMapping.
                        dtoObject.Add(setting.APIMapping, token);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return dtoObject;
        }

        /// <summary>
        /// Returns null when JobDate does not parse, and the date alone when JobTime is empty or
        /// does not parse. Otherwise it passes both values through DateTimeUtil.UtcToLocal and
        /// joins the day of the date to the hour, minute and second of the time. The result goes
        /// through LocalToUtc, and the time's milliseconds are dropped.
        /// </summary>
        private DateTime? CreateDateAndTime(WorkRequestSync record)
        {
            if (!DateTime.TryParse(record.JobDate?.ToString(), out var date))
                return null;
            if (record.JobTime.IsNullOrWhitespace())
                return date;
            if (!DateTime.TryParse(record.JobTime?.ToString(), out var time))
                return date;
            date = DateTimeUtil.UtcToLocal(date);
            time = DateTimeUtil.UtcToLocal(time);
            return DateTimeUtil.LocalToUtc(new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second));
        }
    }
}
