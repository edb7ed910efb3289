using System;

namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// A document's bytes, from the blob store.
    /// </summary>
    public class BlobRequest : RemoteDataRequest
    {
        public BlobRequest(string providerKey, int timeoutMilliseconds)
            : base($"blobs/{Uri.EscapeDataString(providerKey)}", null, timeoutMilliseconds)
        {
        }
    }
}
