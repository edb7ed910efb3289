// Stands in for Xamarin.Essentials' Share and Clipboard: the shared requests (Share.Requests) and the
// copied text (Clipboard.Text) are kept where a test can read them.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Share
    {
        public static List<ShareTextRequest> Requests { get; } = new List<ShareTextRequest>();

        public static Task RequestAsync(ShareTextRequest request)
        {
            lock (Requests)
            {
                Requests.Add(request);
            }

            return Task.CompletedTask;
        }
    }

    public class ShareTextRequest
    {
        public string Text { get; set; }

        public string Title { get; set; }
    }

    public static class Clipboard
    {
        public static string Text { get; set; }

        public static Task SetTextAsync(string text)
        {
            Text = text;
            return Task.CompletedTask;
        }
    }
}
