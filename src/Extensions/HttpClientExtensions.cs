/*
 * Puts the request's token into the client's default Authorization header, with the scheme "rsr".
 */
using System.Net.Http;
using RapidServiceRequest.RemoteDataRequests;

namespace RapidServiceRequest.Extensions
{
    public static class HttpClientExtensions
    {
        public static void SetAuthenticationToken(this HttpClient httpClient, AuthenticatedRemoteDataRequest request)
        {
            // Any old Authorization value is removed first, so the header holds only the current
            // token. The header is client-wide, so every later request sent through this
            // HttpClient carries it.
            if(httpClient.DefaultRequestHeaders.Contains("Authorization"))
            {
                httpClient.DefaultRequestHeaders.Remove("Authorization");
            }
            httpClient.DefaultRequestHeaders.Add("Authorization", "rsr " + request.AuthenticationToken);
        }
    }
}
