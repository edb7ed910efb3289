/*
 * Hands a location, an address, an email recipient, a phone number or a file to other apps through
 * Xamarin.Essentials. Also defines MessageWithTitle, the title-and-message pair that the dialog
 * service's overloads accept.
 */
namespace RapidServiceRequest.Common
{
    using System.IO;
    using System.Threading.Tasks;
    using RapidServiceRequest.Data;
    using RapidServiceRequest.Database;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public class ExternalAppHelper
    {
        public static async Task OpenMapOnLocation(double latitude, double longitude)
        {
            await Map.OpenAsync(new Location(latitude, longitude));
        }

        public static async Task OpenMapOnAddress(string address)
        {
            // Escaping keeps spaces, commas and ampersands from breaking the query; for example,
            // "1 Main St" becomes "1%20Main%20St".
            var mapQuery = System.Uri.EscapeDataString(address);

            string uriString = null;
            if (Device.RuntimePlatform == Device.iOS)
            {
                uriString = $"http://maps.apple.com/?q={mapQuery}";
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                // The geo URI with 0,0 coordinates and a q parameter asks the Android map app to
                // search for the query text.
                uriString = $"geo:0,0?q={mapQuery}";
            }

            // On platforms other than iOS and Android, no URI is built and nothing opens.
            if (uriString == null)
            {
                return;
            }

            await Launcher.OpenAsync(uriString);
        }

        public static async Task OpenEmailWithRecipient(string recipientEmail)
        {
            await Launcher.OpenAsync($"mailto:{recipientEmail}");
        }

        public static async Task OpenPhoneWithNumber(string number)
        {
            await Launcher.OpenAsync($"tel:{number}");
        }

        public static async Task OpenFile(string path)
        {
            // ReadOnlyFile wraps the local path so that the system can offer an app that opens the
            // file.
            await Launcher.OpenAsync(new OpenFileRequest
            {
                File = new ReadOnlyFile(path)
            });
        }
    }

    public class MessageWithTitle
    {
        public MessageWithTitle(string title, string message)
        {
            Title = title;
            Message = message;
        }

        public string Title { get; set; }
        public string Message { get; set; }
    }
}
