/*
 * Fetches the equipment list for one user by wrapping the user ID in a get request and sending it
 * through the inherited unauthenticated get with the shared timeout.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RapidServiceRequest.Dto;
using RapidServiceRequest.RemoteDataRequests;

namespace RapidServiceRequest.Services
{
    public class EquipmentService : RemoteDataService
    {
        public async Task<List<EquipmentDto>> Get(int userID)
        {
            var request = new EquipmentGetRequest(userID, TimeoutMilliseconds);

            return await SendGetRequest<EquipmentGetRequest, List<EquipmentDto>>(request);
        }
    }
}
