using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// One call to the API: where it goes, how long it may take and, for POST and PUT, the object
    /// sent as its JSON body.
    /// </summary>
    public abstract class RemoteDataRequest
    {
        private readonly object data;

        protected RemoteDataRequest(string endpointSuffix, object data, int timeoutMilliseconds)
        {
            EndpointSuffix = endpointSuffix;
            this.data = data;
            TimeoutMilliseconds = timeoutMilliseconds;
        }

        /// <summary>
        /// Relative to the client's base address and without a leading '/', which would drop the
        /// base path; an absolute URL replaces the base address.
        /// </summary>
        public string EndpointSuffix { get; }

        public int TimeoutMilliseconds { get; }

        public HttpContent BuildRequestDataContent()
        {
            return new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
        }
    }
}
