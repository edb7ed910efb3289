/*
 * Registers, refreshes and removes this device's push installation at a notification backend over
 * HTTP. RegisterDeviceAsync sends the installation and stores the token and tags in Preferences
 * only after a success status. RefreshRegistrationAsync reads them back to resend when the token
 * has changed, and DeregisterDeviceAsync deletes the installation and clears both keys. That
 * cached pair is the only state shared across calls and app runs.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace RapidServiceRequest.Services
{
    /// <summary>
    /// Keeps this device's installation at the notification backend; the push token and tags last
    /// registered are kept in Preferences so a changed token can be registered again.
    /// </summary>
    public class NotificationRegistrationService : INotificationRegistrationService
    {
        /// <summary>
        /// This path is appended to baseApiUri, and the DELETE adds the device ID as one more
        /// segment.
        /// </summary>
        private const string RequestPath = "api/notifications/installations";
        private const string CachedDeviceTokenKey = "cached_device_token";
        private const string CachedTagsKey = "cached_tags";

        private readonly string baseApiUri;
        private readonly HttpClient client;

        /// <summary>
        /// baseApiUri ends with '/'.
        /// </summary>
        public NotificationRegistrationService(string baseApiUri, string apiKey)
        {
            this.baseApiUri = baseApiUri;
            client = new HttpClient();
            client.DefaultRequestHeaders.Add("Accept", "application/json");
            // Every request from this client sends the API key in the apikey header.
            client.DefaultRequestHeaders.Add("apikey", apiKey);
        }

        /// <summary>
        /// The service is resolved on each use, so it must be registered in ServiceContainer before
        /// any method runs.
        /// </summary>
        private IDeviceInstallationService DeviceInstallationService => ServiceContainer.Resolve<IDeviceInstallationService>();

        public async Task RegisterDeviceAsync(params string[] tags)
        {
            var deviceInstallation = DeviceInstallationService.GetDeviceInstallation(tags);
            var content = new StringContent(JsonConvert.SerializeObject(deviceInstallation), Encoding.UTF8, "application/json");
            var response = await client.PutAsync(baseApiUri + RequestPath, content);
            // A failure status throws HttpRequestException before the cache is written, so a
            // failed attempt keeps the previous token and tags.
            response.EnsureSuccessStatusCode();

            Preferences.Set(CachedDeviceTokenKey, DeviceInstallationService.Token);
            Preferences.Set(CachedTagsKey, JsonConvert.SerializeObject(tags));
        }

        /// <summary>
        /// Registers again, with the tags last registered, only when the push token has changed
        /// since.
        /// </summary>
        public async Task RefreshRegistrationAsync()
        {
            var cachedToken = Preferences.Get(CachedDeviceTokenKey, null);
            var cachedTags = Preferences.Get(CachedTagsKey, null);
            var token = DeviceInstallationService.Token;

            // Nothing is sent if nothing was ever registered, the current token is blank, or it
            // equals the cached one. For example, cached token A with current token B resends the
            // cached tags and caches B.
            if (cachedToken == null || cachedTags == null || string.IsNullOrWhiteSpace(token) || cachedToken == token)
                return;

            await RegisterDeviceAsync(JsonConvert.DeserializeObject<string[]>(cachedTags));
        }

        public async Task DeregisterDeviceAsync()
        {
            var response = await client.DeleteAsync($"{baseApiUri}{RequestPath}/{DeviceInstallationService.GetDeviceId()}");
            response.EnsureSuccessStatusCode();

            // With both keys gone, refreshing does nothing until RegisterDeviceAsync runs again.
            Preferences.Remove(CachedDeviceTokenKey);
            Preferences.Remove(CachedTagsKey);
        }
    }
}
