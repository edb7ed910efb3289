// Stands in for the platform renderer's part in Page.DisplayAlert: a page that appears is marked as
// displayed (Forms holds alerts back until a renderer does so), and each alert it sends is kept in
// Shown until a test or person answers it with AlertArguments.SetResult.
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RapidServiceRequest.Droid
{
    public static class Alerts
    {
        public static List<AlertArguments> Shown { get; } = new List<AlertArguments>();

        internal static void Attach(Application app)
        {
            app.PageAppearing += (sender, page) => page.IsPlatformEnabled = true;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(Shown, Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(Shown, Page.AlertSignalName, (page, args) =>
            {
                lock (Shown)
                {
                    Shown.Add(args);
                }
            });
        }
    }
}
