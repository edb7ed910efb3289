/*
 * Registers the app's services in ServiceContainer: the caller-supplied device installation
 * factory, plus notification action and registration factories, the latter built from Config's
 * endpoint and API key.
 */
using System;
using RapidServiceRequest.Services;

namespace RapidServiceRequest
{
    public static class Bootstrap
    {
        public static void Begin(Func<IDeviceInstallationService> deviceInstallationService)
        {
            ServiceContainer.Register(deviceInstallationService);
            ServiceContainer.Register<IRSRNotificationActionService>(() => new RSRNotificationActionService());
            ServiceContainer.Register<INotificationRegistrationService>(() => new NotificationRegistrationService(Config.BackendServiceEndpoint, Config.ApiKey));
        }
    }
}
