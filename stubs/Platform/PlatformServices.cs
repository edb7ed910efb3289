// Stands in for Xamarin.Forms.Platform.Android's platform services (Device.PlatformServices): Android as
// the runtime platform, a main thread with its own message loop, timers and the animation ticker.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RapidServiceRequest.Droid
{
    internal class PlatformServices : IPlatformServices
    {
        private readonly MainLoop mainLoop = new MainLoop();

        public bool IsInvokeRequired => !mainLoop.IsCurrentThread;

        /// <summary>
        /// The theme is always Light here, while the Android platform services read the device's
        /// night mode and report Dark while it is on.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => mainLoop.Post(_ => action(), null);

        public Ticker CreateTicker() => new LoopTicker(this);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }

        // Android's default text sizes in scaled pixels.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        /// <summary>
        /// Every name gives Color.Default here, while on Android named platform colours, such as
        /// the theme's accent colour, are looked up in the app's resources.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(uri, cancellationToken);
                response.EnsureSuccessStatusCode();
                return new MemoryStream(await response.Content.ReadAsByteArrayAsync());
            }
        }

        /// <summary>
        /// On Android this returns the app's isolated storage; here the call throws, so any Forms
        /// code that asks for that store fails.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage in the stand-in platform.");

        /// <summary>
        /// On Android this opens the URI in another app through a view intent; here the call throws
        /// NotSupportedException.
        /// </summary>
        public void OpenUriAction(Uri uri) => throw new NotSupportedException("No browser in the stand-in platform.");

        public void QuitApplication() => throw new NotSupportedException("The stand-in platform does not quit the application.");

        // Without renderers there is no native measure; every native view asks for a small fixed size.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(Math.Min(40, widthConstraint), Math.Min(40, heightConstraint)));
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Task.Delay(interval).ContinueWith(_ => BeginInvokeOnMainThread(() =>
            {
                if (callback())
                {
                    StartTimer(interval, callback);
                }
            }));
        }

        /// <summary>
        /// The main thread: runs posted work one item at a time, with itself as the synchronization
        /// context, so awaits started there resume there.
        /// </summary>
        private class MainLoop : SynchronizationContext
        {
            private readonly BlockingCollection<Tuple<SendOrPostCallback, object>> queue = new BlockingCollection<Tuple<SendOrPostCallback, object>>();
            private readonly Thread thread;

            public MainLoop()
            {
                thread = new Thread(Run) { IsBackground = true, Name = "Main" };
                thread.Start();
            }

            public bool IsCurrentThread => Thread.CurrentThread == thread;

            public override void Post(SendOrPostCallback d, object state) => queue.Add(Tuple.Create(d, state));

            public override SynchronizationContext CreateCopy() => this;

            private void Run()
            {
                SetSynchronizationContext(this);
                foreach (var item in queue.GetConsumingEnumerable())
                {
                    try
                    {
                        item.Item1(item.Item2);
                    }
                    catch (Exception ex)
                    {
                        Platform.OnUnhandledException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Drives Forms animations: while enabled, signals about 60 times a second on the main thread.
        /// </summary>
        private class LoopTicker : Ticker
        {
            private readonly PlatformServices services;
            private Timer timer;

            public LoopTicker(PlatformServices services)
            {
                this.services = services;
            }

            protected override void EnableTimer()
            {
                timer = new Timer(_ => services.BeginInvokeOnMainThread(() => SendSignals()), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }
    }
}
