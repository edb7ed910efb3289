// Stands in for the Android head's IDeviceInstallationService (Firebase push): the push token is
// whatever the host sets in Token; the device id is made once per instance.
using System;
using System.Collections.Generic;
using RapidServiceRequest.Models;
using RapidServiceRequest.Services;

namespace RapidServiceRequest.Droid
{
    public class DeviceInstallationService : IDeviceInstallationService
    {
        private readonly string deviceId = Guid.NewGuid().ToString("N");

        public string Token { get; set; }

        public bool NotificationsSupported => true;

        public string GetDeviceId() => deviceId;

        public DeviceInstallation GetDeviceInstallation(params string[] tags)
        {
            if (string.IsNullOrWhiteSpace(Token))
            {
                throw new Exception("Unable to resolve token for FCM.");
            }

            return new DeviceInstallation
            {
                InstallationId = GetDeviceId(),
                Platform = "fcm",
                PushChannel = Token,
                Tags = new List<string>(tags)
            };
        }
    }
}
