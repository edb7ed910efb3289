using System;
using System.IO;
using System.Threading.Tasks;
using ApiStub;
using RapidServiceRequest.Droid;
using RapidServiceRequest.Host;
using Xamarin.Forms;
using Xunit;

// The app keeps static state (RSRApp.Instance, the popup stack, preferences): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RapidServiceRequest.Tests
{
    /// <summary>
    /// One run of the app as host/ starts it: the replacement server in-process on 127.0.0.1 with the
    /// seed, a fresh data folder (where MyDocuments points), then AppStart. Dispose puts the app to
    /// sleep (stopping the sync) and stops the server.
    /// </summary>
    public sealed class AppFixture : IAsyncDisposable
    {
        public RunningApi Api { get; private set; }
        public RSRApp App { get; private set; }
        public string DataFolder { get; private set; }

        public static async Task<AppFixture> StartAsync(AppFixture sameDataAs = null)
        {
            var fixture = new AppFixture();
            fixture.Api = sameDataAs?.Api ?? await ApiServer.StartAsync("http://127.0.0.1:0");
            fixture.DataFolder = sameDataAs?.DataFolder ?? Path.Combine(Path.GetTempPath(), "rsr-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(fixture.DataFolder, "Documents"));
            Environment.SetEnvironmentVariable("HOME", fixture.DataFolder);
            Platform.UnhandledException -= Rethrow;
            Platform.UnhandledException += Rethrow;
            Alerts.Shown.Clear();
            fixture.App = await AppStart.StartAsync(fixture.Api.BaseAddress);
            return fixture;
        }

        private static void Rethrow(Exception e) => Console.Error.WriteLine("main thread: " + e);

        /// <summary>The page shown; from the test thread only (it waits for the main thread).</summary>
        public Page Shown => Ui(() => AppStart.ShownPage(App)).Result;

        /// <summary>Runs on the app's main thread, as a person's touch would.</summary>
        public static Task<T> Ui<T>(Func<T> func) => Device.InvokeOnMainThreadAsync(func);
        public static Task Ui(Action action) => Device.InvokeOnMainThreadAsync(action);
        public static Task Ui(Func<Task> func) => Device.InvokeOnMainThreadAsync(func);

        /// <summary>Waits until the condition, checked on the main thread, holds.</summary>
        public static async Task Until(Func<bool> condition, int seconds = 30)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!await Ui(condition))
            {
                if (DateTime.UtcNow > end)
                {
                    throw new TimeoutException("The app did not reach the expected state.");
                }
                await Task.Delay(50);
            }
        }

        public async Task SleepAsync() => await Ui(() => App.SendSleep());

        public async ValueTask DisposeAsync()
        {
            await SleepAsync();
            await Api.DisposeAsync();
        }
    }
}
