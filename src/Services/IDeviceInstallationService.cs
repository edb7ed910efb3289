/*
 * Push notification device contract: a settable token, a support check, a device id, and an
 * installation built with tags.
 */
using RapidServiceRequest.Models;

namespace RapidServiceRequest.Services
{
    public interface IDeviceInstallationService
    {
        string Token { get; set; }
        bool NotificationsSupported { get; }
        string GetDeviceId();
        DeviceInstallation GetDeviceInstallation(params string[] tags);
    }
}
