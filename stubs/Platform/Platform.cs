// Stands in for the Forms.Init part of the Android head (MainActivity): platform services, system
// resources and the app's platform interfaces, set up before the host creates RSRApp.
using System;
using System.Runtime.ExceptionServices;
using RapidServiceRequest.Common;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RapidServiceRequest.Droid
{
    public static class Platform
    {
        private static readonly object initLock = new object();
        private static bool initialized;

        /// <summary>
        /// Raised on the main thread for an exception thrown by work posted there (an async void
        /// handler, a timer callback). Without a handler the exception ends the process, as on a phone.
        /// </summary>
        public static event Action<Exception> UnhandledException;

        /// <summary>
        /// The registered IAppLauncher, for a test to set InstalledApps and read Launched.
        /// </summary>
        public static AppLauncher AppLauncher { get; } = new AppLauncher();

        /// <summary>
        /// Starts the main thread and registers what Forms.Init and the Android head give the app.
        /// The app is then created and used on the main thread, e.g. through
        /// Device.InvokeOnMainThreadAsync. A second call does nothing.
        /// </summary>
        public static void Init()
        {
            lock (initLock)
            {
                if (initialized)
                {
                    return;
                }

                initialized = true;
                Device.PlatformServices = new PlatformServices();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
                DependencyService.Register<IKeyboardHelper, KeyboardHelper>();
                DependencyService.RegisterSingleton<IAppLauncher>(AppLauncher);
            }
        }

        /// <summary>
        /// What the Android head's LoadApplication does, on the main thread: the app starts and its
        /// page is laid out on a phone-sized screen and appears.
        /// </summary>
        public static void LoadApplication(Application app)
        {
            Alerts.Attach(app);
            // A new root page replaces the shown one, as the activity's content view does.
            app.PropertyChanging += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage) && app.MainPage != null)
                {
                    ((IPageController)app.MainPage).SendDisappearing();
                }
            };
            app.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    Show(app.MainPage);
                }
            };
            app.SendStart();
            Show(app.MainPage);
        }

        private static void Show(Page page)
        {
            page.Layout(new Rectangle(0, 0, 400, 800));
            ((IPageController)page).SendAppearing();
        }

        internal static void OnUnhandledException(Exception exception)
        {
            var handler = UnhandledException;
            if (handler == null)
            {
                ExceptionDispatchInfo.Capture(exception).Throw();
            }

            handler(exception);
        }
    }
}
