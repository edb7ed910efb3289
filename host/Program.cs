/*
 * Runs the app from the command line: it starts the app against the server given after --api and
 * prints the shown page's type. It then triggers each stdin line as a notification action on the
 * main thread and prints the page again, until input ends.
 */
using System;
using RapidServiceRequest.Services;
using Xamarin.Forms;

namespace RapidServiceRequest.Host
{
    public static class Program
    {
        // dotnet run --project host -- --api http://127.0.0.1:5080/
        public static int Main(string[] args)
        {
            // The value must follow the flag, e.g. ["--api"] gives i = 0, but 1 is not below 1, so
            // api stays null.
            var api = Array.IndexOf(args, "--api") is var i && i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
            if (api == null)
            {
                Console.Error.WriteLine("usage: --api http://127.0.0.1:5080/");
                return 2;
            }

            var app = AppStart.StartAsync(api).GetAwaiter().GetResult();
            Console.WriteLine("Shown: " + AppStart.ShownPage(app).GetType().Name);

            // Each line is a tapped notification's action, e.g. RSR_JOB_STATUS_NOTIFICATION_CLICK.
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var action = line.Trim();
                Device.InvokeOnMainThreadAsync(() => ServiceContainer.Resolve<IRSRNotificationActionService>().TriggerAction(action)).Wait();
                Console.WriteLine("Shown: " + AppStart.ShownPage(app).GetType().Name);
            }

            return 0;
        }
    }
}
