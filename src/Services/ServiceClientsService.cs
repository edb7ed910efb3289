/*
 * Wraps the service-client endpoints. Each method builds a request from its arguments, the session
 * provider and the shared timeout, then passes it to the matching RemoteDataService helper, which
 * throws when there is no network or the status is not a success.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.Dto;
using RapidServiceRequest.RemoteDataRequests;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RapidServiceRequest.Services
{
    public class ServiceClientsService : RemoteDataService
    {
        public async Task<List<ServiceClientDto>> Get(ISessionProvider sessionProvider)
        {
            var request = new ServiceClientsGetRequest(sessionProvider, TimeoutMilliseconds); 
            // Passes writeToConsole as true, so the endpoint, the status and the raw response body
            // are written to the console for this call.
            return await SendAuthenticatedGetRequest<ServiceClientsGetRequest, List<ServiceClientDto>>(request, true);
        }

        public async Task<List<ServiceClientDto>> Add(string activationCode, ISessionProvider sessionProvider)
        {
            var request = new ServiceClientsPostRequest(activationCode, sessionProvider, TimeoutMilliseconds); 
            return await SendAuthenticatedPostRequest<ServiceClientsPostRequest, List<ServiceClientDto>>(request);
        }

        public async Task<ValidateActivationCodeDto> ValidateActivationCode(string activationCode, ISessionProvider sessionProvider)
        {
            var request = new ValidateActivationCodeRequest(activationCode, sessionProvider, TimeoutMilliseconds);
            // Uses the unauthenticated POST helper, so this class adds no Authorization header
            // here.
            return await SendPostRequest<ValidateActivationCodeRequest, ValidateActivationCodeDto>(request);
        }

        public async Task<BaseDto> Delete(int serviceClientID, int contractorID,  ISessionProvider sessionProvider)
        {
            var request = new ServiceClientsDeleteRequest(serviceClientID, contractorID, sessionProvider, TimeoutMilliseconds);
            return await SendAuthenticatedDeleteRequest<ServiceClientsDeleteRequest, BaseDto>(request);
        }
    }
}
