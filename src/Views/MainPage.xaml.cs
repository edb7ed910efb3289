/*
 * Routes notification actions to the page's main content and holds one back until the page is
 * showing. OnAppearing and OnDisappearing toggle the flag that decides whether the
 * NotificationAction setter delivers at once or stores the action for the next OnAppearing to
 * deliver and clear.
 */
using RapidServiceRequest.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RapidServiceRequest.Common;

namespace RapidServiceRequest.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : RSRPage
    {
        bool canProcessNotification;
        RapidServiceRequestAction? notificationAction;

        public RapidServiceRequestAction? NotificationAction
        {
            get { return notificationAction; }
            set {
                notificationAction = value;

                // A value set while the page is showing goes straight to the content. Otherwise it
                // waits for OnAppearing.
                if (canProcessNotification && notificationAction.HasValue) 
                { 
                    MainContent?.ProcessNotification(notificationAction.Value); 
                    // Cleared after delivery so the next OnAppearing does not deliver it again.
                    notificationAction = null;
                }
            }
        }

        public MainPage()
        {
            InitializeComponent();
        }

        public MainPage(RapidServiceRequestAction? notificationAction) : this()
        {
            // Runs before the page appears, so the flag is still false and the action is only
            // stored.
            NotificationAction = notificationAction;
        }

        protected override void OnAppearing()
        {
            canProcessNotification = true;
            base.OnAppearing();

            if (NotificationAction != null)
            {
                MainContent?.ProcessNotification(NotificationAction.Value);
                // Goes through the setter, where a null value just clears the field.
                NotificationAction = null;
            }

            App.HideKeyboard();
        }

        protected override void OnDisappearing()
        {
            canProcessNotification = false;
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            CommandRouteArg arg = new CommandRouteArg();
            MainContent.RouteHeaderBackTapCommand(arg);

            // When the content marks the press handled, returning true consumes it; otherwise
            // default back navigation runs.
            if (arg.Handled)
                return true;

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Delivers immediately, without the visibility check the property setter applies.
        /// </summary>
        public void ProcessNotification(RapidServiceRequestAction notificationAction)
        {
            MainContent?.ProcessNotification(notificationAction);
        }
    }
}
