/*
 * Builds a geocode request whose body holds the street location, city, state and postal code; the
 * base class exposes the session's AuthenticationToken.
 */
using RapidServiceRequest.Common;

namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// Turns an address into coordinates; sent without the token.
    /// </summary>
    public class GetLocationCoordinatesPostRequest : AuthenticatedRemoteDataRequest
    {
        public GetLocationCoordinatesPostRequest(string location, string city, string state, string postalCode, ISessionProvider sessionProvider, int timeoutMilliseconds)
            : base(sessionProvider, "geocode",
                new { Location = location, City = city, State = state, PostalCode = postalCode }, timeoutMilliseconds)
        {
        }
    }
}
