/*
 * Holds static connection settings; the static constructor runs after the field initializers, so
 * callers always read the values it assigns.
 */
namespace RapidServiceRequest
{
    public static class Config
    {
        public static string ApiKey = "API_KEY";
        public static string BackendServiceEndpoint = "BACKEND_SERVICE_ENDPOINT";

        static Config()
        {
            ApiKey = "<your_api_key>";
            BackendServiceEndpoint = "<your_api_app_url>";
        }
    }
}
