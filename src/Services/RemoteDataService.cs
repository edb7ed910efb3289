/*
 * Base HTTP layer for the app's remote calls. Derived services build RemoteDataRequest objects and
 * pass them to the protected Send*Request helpers. Each helper checks connectivity, creates a
 * short-lived HttpClient against RSRApp.ApiBaseUrl, sends the request, requires a success status
 * and deserializes the JSON body into the requested type. The authenticated variants also add an
 * Authorization header built from the request's token. Blob downloads use a separate client
 * against RSRApp.BlobBaseUrl and report results through callbacks on a background task instead of
 * returning tasks. Calls share no state beyond the constants.
 */
using Newtonsoft.Json;
using RapidServiceRequest.Common;
using RapidServiceRequest.RemoteDataRequests;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace RapidServiceRequest.Services
{
    /// <summary>
    /// Outcome of one blob download, passed to the GetBlob and GetBlobs callbacks; ResponseMessage
    /// stays null whenever ProcessError is set.
    /// </summary>
    public class GetBlobResult
    {
        public Models.Blob Blob { get; set; }
        public HttpResponseMessage ResponseMessage { get; set; }
        /// <summary>
        /// True only for the last callback of a batch, so callers can tell when a GetBlobs run has
        /// finished.
        /// </summary>
        public bool IsLast { get; set; }
        /// <summary>
        /// Set when the download threw for any reason, such as no network, a timeout or a
        /// non-success status.
        /// </summary>
        public bool ProcessError { get; set; }
    }

    public class RemoteDataService
    {
        /// <summary>
        /// Per-request timeout passed to every request object and applied as HttpClient.Timeout;
        /// 15000 ms is 15 seconds.
        /// </summary>
        protected const int TimeoutMilliseconds = 15000;
        /// <summary>
        /// Scheme of the Authorization header, so authenticated requests send this scheme followed
        /// by the request's token.
        /// </summary>
        private const string authHeaderPrefix = "rsr";

        #region Public Methods

        /// <summary>
        /// Downloads the blobs one after another on a thread-pool task and returns at once. The
        /// callback runs once per blob, in list order, on that background thread, and an empty list
        /// produces no callback.
        /// </summary>
        public void GetBlobs(List<Models.Blob> blobs, Action<GetBlobResult> callback)
        {
            Task.Run(async () =>
            {
                for (var x = 0; x < blobs.Count; x++)
                {
                    var blob = blobs[x];
                    // With three blobs, x takes the values 0, 1 and 2, and only x == 2 gets IsLast
                    // because it equals Count - 1.
                    var result = new GetBlobResult()
                    {
                        Blob = blob,
                        IsLast = x == blobs.Count - 1
                    };

                    try
                    {

                        var response = await GetBlob(
                            new BlobRequest(blob.ProviderKey, TimeoutMilliseconds));
                        result.ResponseMessage = response;

                    }
                    catch (Exception e)
                    {
                        // The failure is logged and flagged instead of rethrown, so the loop moves
                        // on to the next blob.
                        Console.WriteLine(e?.Message);
                        result.ProcessError = true;
                    }

                    // The callback is outside the try, so an exception it throws ends the loop and
                    // the remaining blobs are not fetched.
                    callback?.Invoke(result);
                }
            });
        }
        
        /// <summary>
        /// Single-blob form of GetBlobs: it makes one callback, always marked IsLast, with the same
        /// error handling.
        /// </summary>
        public void GetBlob(Models.Blob blob, Action<GetBlobResult> callback)
        {
            Task.Run(async () =>
           {
               var result = new GetBlobResult()
               {
                   Blob = blob,
                   IsLast = true
               };

               try
               {
                   
                   var response = await GetBlob(
                       new BlobRequest(blob.ProviderKey, TimeoutMilliseconds));
                   result.ResponseMessage = response;

               }
               catch (Exception e)
               {
                   Console.WriteLine(e?.Message);
                   result.ProcessError = true;
               }

               callback?.Invoke(result);
           });
        }

        #endregion
    
        #region Private Methods

        /// <summary>
        /// Returns the raw response for the caller to read. EnsureSuccessStatusCode turns non-2xx
        /// statuses into HttpRequestException, which the public GetBlob methods turn into
        /// ProcessError.
        /// </summary>
        private async Task<HttpResponseMessage> GetBlob(BlobRequest request)
        {
            if (!IsConnected)
            {
                throw new NoNetworkConnectionException("Remote data service is not connected.");
            }

            // GetAsync with its default completion option buffers the body before returning, so
            // the returned response can still be read after this client is disposed.
            using (var httpClient = CreateBlobClient(request))
            {
                var response = await httpClient.GetAsync(request.EndpointSuffix);
                response.EnsureSuccessStatusCode();
                return response;
            }
        }

        private HttpClient CreateBlobClient<TRequest>(TRequest request) where TRequest : RemoteDataRequest
        {
            var httpClient = new HttpClient
            {
                BaseAddress = new Uri(RSRApp.BlobBaseUrl),
                Timeout = TimeSpan.FromMilliseconds(request.TimeoutMilliseconds)
            };

            // The blob client replaces all default headers: it asks for binary content and sends a
            // fixed Authorization value instead of a per-user token.
            httpClient.DefaultRequestHeaders.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/octet-stream"));
            httpClient.DefaultRequestHeaders.Add("Authorization", "BLOB_API_KEY_PLACEHOLDER");
            
            return httpClient;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Only full internet access counts. Local-only, constrained or unknown access makes every
        /// send method throw NoNetworkConnectionException before any request is made.
        /// </summary>
        public bool IsConnected => Connectivity.NetworkAccess == NetworkAccess.Internet;

        #endregion

        #region Protected Methods

        /// <summary>
        /// API client with no extra headers; callers add Authorization themselves where needed. A
        /// new client is created and disposed for each request.
        /// </summary>
        private HttpClient CreateClient<TRequest>(TRequest request) where TRequest : RemoteDataRequest
        {
            var httpClient = new HttpClient
            {
                BaseAddress = new Uri(RSRApp.ApiBaseUrl),
                Timeout = TimeSpan.FromMilliseconds(request.TimeoutMilliseconds)
            };
            return httpClient;
        }

        /// <summary>
        /// Unauthenticated GET. A non-success status throws HttpRequestException before the body is
        /// read, and JSON parsing runs on the thread pool through Task.Run.
        /// </summary>
        protected async Task<TResponse> SendGetRequest<TRequest, TResponse>(TRequest request)
            where TRequest : RemoteDataRequest
        {
            if (!IsConnected)
            {
                throw new NoNetworkConnectionException("Remote data service is not connected.");
            }

            string responseString;
            using (var httpClient = CreateClient(request))
            {
                var response = await httpClient.GetAsync(request.EndpointSuffix);
                response.EnsureSuccessStatusCode();
                responseString = await response.Content.ReadAsStringAsync();
                return await Task.Run(() =>
                {
                    return JsonConvert.DeserializeObject<TResponse>(responseString);
                });
            }
        }

        /// <summary>
        /// Unauthenticated POST; the request object supplies the body through
        /// BuildRequestDataContent.
        /// </summary>
        protected async Task<TResponse> SendPostRequest<TRequest, TResponse>(TRequest request)
            where TRequest : RemoteDataRequest
        {
            if (!IsConnected)
            {
                throw new NoNetworkConnectionException("Remote data service is not connected.");
            }

            var endpointSuffix = request.EndpointSuffix;
            var content = request.BuildRequestDataContent();
            string responseString;
            using (var httpClient = CreateClient(request))
            {
                var response = await httpClient.PostAsync(endpointSuffix, content);
                response.EnsureSuccessStatusCode();
                responseString = await response.Content.ReadAsStringAsync();

                return await Task.Run<TResponse>(() =>
                {
                    return JsonConvert.DeserializeObject<TResponse>(responseString);
                });
            }
        } 
        
        /// <summary>
        /// With writeToConsole set, the endpoint and status are logged before the success check, so
        /// failed calls are still logged; the raw body is logged on success.
        /// </summary>
        protected async Task<TResponse> SendAuthenticatedGetRequest<TRequest, TResponse>(TRequest request, bool writeToConsole = false)
            where TRequest : AuthenticatedRemoteDataRequest
        {
            if (!IsConnected)
            {
                throw new NoNetworkConnectionException("Remote data service is not connected.");
            }

            string responseString;
            using (var httpClient = CreateClient(request))
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(authHeaderPrefix, request.AuthenticationToken);
                var response = await httpClient.GetAsync(request.EndpointSuffix);
                if (writeToConsole)
                    Console.WriteLine($"{request.EndpointSuffix} {response.StatusCode}");
                // This thread id line is written on every call, whatever writeToConsole is.
                Console.WriteLine("SR Thread " + Thread.CurrentThread.ManagedThreadId);
                response.EnsureSuccessStatusCode();
                responseString = await response.Content.ReadAsStringAsync();
                
                if(writeToConsole)
                    Console.WriteLine(responseString);
                
                return await Task.Run(() =>
                {
                    return JsonConvert.DeserializeObject<TResponse>(responseString);
                });
            }
        }

        /// <summary>
        /// Same flow as the authenticated GET, but with a body from BuildRequestDataContent and no
        /// optional console logging.
        /// </summary>
        protected async Task<TResponse> SendAuthenticatedPostRequest<TRequest, TResponse>(TRequest request)
            where TRequest : AuthenticatedRemoteDataRequest
        {
            if (!IsConnected)
            {
                throw new NoNetworkConnectionException("Remote data service is not connected.");
            }

            string responseString;
            using (var httpClient = CreateClient(request))
            {
                httpClient.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue(authHeaderPrefix, request.AuthenticationToken);

                var content = request.BuildRequestDataContent();
                var response = await httpClient.PostAsync(request.EndpointSuffix, content);
                response.EnsureSuccessStatusCode();
                responseString = await response.Content.ReadAsStringAsync();

                return await Task.Run(() =>
                {
                    return JsonConvert.DeserializeObject<TResponse>(responseString);
                });
            }
        }

        /// <summary>
        /// Same as the authenticated POST except that it sends PUT.
        /// </summary>
        protected async Task<TResponse> SendAuthenticatedPutRequest<TRequest, TResponse>(TRequest request)
            where TRequest : AuthenticatedRemoteDataRequest
        {
            if (!IsConnected)
            {
                throw new NoNetworkConnectionException("Remote data service is not connected.");
            }

            string responseString;
            using (var httpClient = CreateClient(request))
            {
                httpClient.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue(authHeaderPrefix, request.AuthenticationToken);

                var content = request.BuildRequestDataContent();
                var response = await httpClient.PutAsync(request.EndpointSuffix, content);
                response.EnsureSuccessStatusCode();
                responseString = await response.Content.ReadAsStringAsync();

                return await Task.Run(() =>
                {
                    return JsonConvert.DeserializeObject<TResponse>(responseString);
                });
            }
        }

        /// <summary>
        /// DELETE still reads and deserializes the response body, so callers receive a typed
        /// result.
        /// </summary>
        protected async Task<TResponse> SendAuthenticatedDeleteRequest<TRequest, TResponse>(TRequest request)
            where TRequest : AuthenticatedRemoteDataRequest
        {
            if (!IsConnected)
            {
                throw new NoNetworkConnectionException("Remote data service is not connected.");
            }

            string responseString;
            using (var httpClient = CreateClient(request))
            {
                httpClient.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue(authHeaderPrefix, request.AuthenticationToken);

                var response = await httpClient.DeleteAsync(request.EndpointSuffix);
                response.EnsureSuccessStatusCode();
                responseString = await response.Content.ReadAsStringAsync();

                return await Task.Run(() =>
                {
                    return JsonConvert.DeserializeObject<TResponse>(responseString);
                });
            }
        }

        #endregion
    }
}
