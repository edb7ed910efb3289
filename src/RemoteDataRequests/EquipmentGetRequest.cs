namespace RapidServiceRequest.RemoteDataRequests
{
    /// <summary>
    /// The equipment tree offered by the user's service clients.
    /// </summary>
    public class EquipmentGetRequest : RemoteDataRequest
    {
        public EquipmentGetRequest(int userID, int timeoutMilliseconds)
            : base($"users/{userID}/equipment", null, timeoutMilliseconds)
        {
        }
    }
}
