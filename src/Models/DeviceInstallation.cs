using System.Collections.Generic;
using Newtonsoft.Json;

namespace RapidServiceRequest.Models
{
    /// <summary>
    /// The device's push registration as the notification backend takes it.
    /// </summary>
    public class DeviceInstallation
    {
        [JsonProperty("installationId")]
        public string InstallationId { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; }

        [JsonProperty("pushChannel")]
        public string PushChannel { get; set; }

        [JsonProperty("tags")]
        public List<string> Tags { get; set; }
    }
}
