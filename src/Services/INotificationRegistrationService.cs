/*
 * Async contract to register a device with tags, refresh that registration, or deregister it.
 */
using System.Threading.Tasks;

namespace RapidServiceRequest.Services
{
    public interface INotificationRegistrationService
    {
        Task DeregisterDeviceAsync();

        Task RegisterDeviceAsync(params string[] tags);

        Task RefreshRegistrationAsync();
    }
}
