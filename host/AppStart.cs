// The start of the app, as the Android head does it: the platform stand-in,
// Bootstrap, the server addresses, RSRApp, start, and the device's registration for push.
using System;
using System.Threading.Tasks;
using RapidServiceRequest.Droid;
using RapidServiceRequest.Services;
using Xamarin.Forms;

namespace RapidServiceRequest.Host
{
    public static class AppStart
    {
        /// <summary>
        /// Points the app at the server on api (e.g. http://127.0.0.1:5080/), creates it on the main
        /// thread and returns it once started. The data folder is where MyDocuments points.
        /// </summary>
        public static async Task<RSRApp> StartAsync(string api, string pushToken = "host-push-token")
        {
            Platform.Init();
            Bootstrap.Begin(() => new DeviceInstallationService { Token = pushToken });

            api = api.TrimEnd('/') + "/";
            RSRApp.ApiBaseUrl = api + "api/";
            RSRApp.ApiBaseUrlUiSettings = api;
            RSRApp.BlobBaseUrl = api + "blob/";
            Config.BackendServiceEndpoint = api;

            var app = await Device.InvokeOnMainThreadAsync(() =>
            {
                var created = new RSRApp();
                Platform.LoadApplication(created);
                return created;
            });

            // The platform registers the device once it has a push token.
            var registration = ServiceContainer.Resolve<INotificationRegistrationService>();
            await registration.RefreshRegistrationAsync();
            await registration.RegisterDeviceAsync();
            return app;
        }

        /// <summary>The page the user sees: the top of the navigation page that is the root.</summary>
        public static Page ShownPage(RSRApp app) =>
            app.MainPage is NavigationPage navigation ? navigation.CurrentPage : app.MainPage;
    }
}
