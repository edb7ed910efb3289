/*
 * Sets up the app root for a Xamarin.Forms service-request client. The constructor builds shared
 * data, navigation, sync and dialog services, then picks the first page by login state. Sync
 * starts on resume and stops on sleep, and only while a user is logged in. Notification actions
 * are sent to the main page if it is showing.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.Data;
using RapidServiceRequest.Models;
using RapidServiceRequest.Services;
using RapidServiceRequest.Views;
using RapidServiceRequest.Views.Auth;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest
{
    public partial class RSRApp : Application
    {
        public static RSRApp Instance { get; private set; }

        public AppData Data { get; set; }

        public INavigationService NavigationService { get; set; }

        public DialogService DialogService { get; private set; }

        public RSRSynchronizationProcessor SynchronizationProcessor { get; }

        public Views.Orientation Orientation { get; set; }

        public RSRApp()
        {
            InitializeComponent();
            // Active and upcoming job lists share one DataTemplate instance built by
            // LoadDataTemplate.
            Resources["ActiveJobCellTemplate"] = Resources["UpcomingJobCellTemplate"] = new DataTemplate(LoadDataTemplate);
            Resources["FinishedJobCellTemplate"] = JobListItemExtra;
            // The factory calls BackgroundTemplate.CreateContent each time, so every control using
            // this template gets its own content.
            Resources["PictureBackground"] = new ControlTemplate(() => BackgroundTemplate.CreateContent());

            Data = new AppData();
            // Data is initialised before the sync processor is built, and that processor gets the
            // same AppData object for both arguments.
            Data.Init();

            InitNavigationService();

            SynchronizationProcessor = new RSRSynchronizationProcessor(Data, Data);
            DialogService = new DialogService();

            Instance = this;

            this.Data.LoadLoggedUser();

            ServiceContainer.Resolve<IRSRNotificationActionService>().OnNotificationAction += NotificationActionTriggered;

            // The root page is chosen after LoadLoggedUser, so IsLoggedIn reflects the stored
            // session.
            if (Data.IsLoggedIn)
            {
                this.SetRootPage(AppPageKey.MainPage);
            }
            else
            {
                this.SetRootPage(AppPageKey.AuthPage);
            }
        }

        private void InitNavigationService()
        {
            this.NavigationService = new NavigationService();
            this.NavigationService.Configure(AppPageKey.AuthPage, typeof(AuthPage));
            this.NavigationService.Configure(AppPageKey.MainPage, typeof(MainPage));
            this.NavigationService.Configure(AppPageKey.ResetPasswordPage, typeof(ResetPasswordPage));
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
            this.StopSync();
        }

        protected override void OnResume()
        {
            this.StartSync();
        }

        public bool Logout()
        {
            // The username is read before Data.Logout runs, so the value saved to preferences
            // comes from the user who was logged in.
            var lastUserName = this.Data.LoggedUser.Username;

            if (!this.Data.Logout())
            {
                // On a failed logout, sync keeps running and the current page stays.
                return false;
            }

            // Runs only on a successful logout. StopSync checks IsLoggedIn, which Logout has already
            // cleared, so the processor is stopped directly.
            this.SynchronizationProcessor.Stop();

            Preferences.Set("last_used_username", lastUserName);

            this.SetRootPage(AppPageKey.AuthPage);

            return true;
        }

        public void SetRootPage(AppPageKey pageKey, object parameter = null)
        {
            // The cast requires NavigationService to hold a Common.NavigationService; any other
            // INavigationService assigned to the property throws InvalidCastException here.
            this.MainPage = ((Common.NavigationService)this.NavigationService).SetRootPage(pageKey, parameter);
        }

        public void StartSync()
        {
            if (this.Data.IsLoggedIn)
            {
                this.SynchronizationProcessor.Start();
            }
        }

        public void StopSync()
        {
            if (this.Data.IsLoggedIn)
            {
                this.SynchronizationProcessor.Stop();
            }
        }

        public void HideKeyboard()
        {
            // Does nothing if no IKeyboardHelper is registered for the platform.
            DependencyService.Get<IKeyboardHelper>()?.HideKeyboard();
        }

        private void NotificationActionTriggered(object sender, RapidServiceRequestAction e)
        {
            this.ShowActionAlert(e);
        }

        private void ShowActionAlert(RapidServiceRequestAction action)
        {
            // A MainPage shown directly handles the action at once.
            if (this.MainPage is MainPage)
            {
                (this.MainPage as MainPage).ProcessNotification(action);
            }
            else if (this.MainPage is TransitionNavigationPage)
            {
                var transitionNavigation = this.MainPage as TransitionNavigationPage;
                var mainPage = transitionNavigation.CurrentPage as MainPage;

                if (mainPage != null)
                {
                    // When MainPage sits inside a TransitionNavigationPage, the action is only
                    // stored on it; with any other root page, such as the auth page, it is
                    // dropped.
                    mainPage.NotificationAction = action;
                }
            }
        }
    }
}
