/*
 * Returns the app's primary color from application resources. It uses the Android entry on Android
 * and the iOS entry on every other platform. Each entry must hold a Color, or the cast throws.
 */
using Xamarin.Forms;

namespace RapidServiceRequest.Extensions
{
    public static class ResourcesExtensions
    {
        public static Color GetAppPrimaryColor(this Application application)
        {
            if (Device.RuntimePlatform == Device.Android)
                return (Color)application.Resources["AppPrimaryColorAndroid"];
            else
                return (Color)application.Resources["AppPrimaryColoriOS"];
        }
    }
}
