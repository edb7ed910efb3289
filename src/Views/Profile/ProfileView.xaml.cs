/*
 * A profile screen that binds a ProfileViewModel built from the shared app data and reloads it
 * each time the screen is shown. Most button taps become UI commands sent through SendCommand for
 * other screens to handle, while logout calls App directly. Back navigation is passed to the base
 * class's caller-context routing. On iOS the background is stretched past the side safe-area
 * insets.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.Models;
using RapidServiceRequest.Resx;
using RapidServiceRequest.ViewModels.Profile;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileView : RSRScreenContentView
    {
        /// <summary>
        /// Created once in the constructor and also set as BindingContext, so the XAML bindings and
        /// LoadData work on the same instance.
        /// </summary>
        readonly ProfileViewModel viewModel;

        public override string HeaderIcon => "person";
        public override string HeaderLabel => AppResources.Profile;

        public ProfileView() 
        {
            InitializeComponent();
            BindingContext = viewModel = new ProfileViewModel(RSRApp.Instance.Data);
        }

        public override void BackCommandReceived(CommandRouteArg arg)
        {
            // The result of returning to the calling screen decides whether the back command
            // counts as handled.
            arg.Handled = NavigateToCallerContext(this);
        }

       public override void OnShown(object sender, UICommand arg)
            {
            // The base handling runs first, then the header is set and the data is reloaded, so
            // the profile is refreshed on every showing and not only at construction.
            base.OnShown(sender, arg);
            SetHeaderFlags(UIHeaderFlags.BackPrevious, UIHeaderFlags.ActionNone);
            viewModel.LoadData();
        }

        private void EditProfileButton_Tapped(object sender, EventArgs e)
        {
            SendCommand(this, UICommandType.ShowProfileEdit);
        }

        private void ChangePasswordButton_Tapped(object sender, EventArgs e)
        {
            SendCommand(this, UICommandType.ShowChangePassword);
        }

        private void LogoutButton_Tapped(object sender, EventArgs e)
        {
            App.Logout();
        }

        private void ServiceClientsButton_Tapped(object sender, EventArgs e)
        {
            SendCommand(this, UICommandType.ShowServiceClientsList);
        }

        private void DocumentsButton_Tapped(object sender, EventArgs e)
        {
            SendCommand(this, UICommandType.ShowDocuments);
        }

        private void PaymentsButton_Tapped(object sender, EventArgs e)
        {
            SendCommand(this, UICommandType.ShowPayments);
        }

        private void SupportButton_Tapped(object sender, EventArgs e)
        {
        }

        public override void UpdateSafeAreaPaddingForIos(Thickness safeAreaInsets)
        {
            base.UpdateSafeAreaPaddingForIos(safeAreaInsets);

            // Negating the side insets pulls the background out under them while the top and
            // bottom margins stay unchanged; for example, a left inset of 44 gives a left margin
            // of -44.
            BackgroundLayout.Margin = new Thickness(
                safeAreaInsets.Left * -1d,
                BackgroundLayout.Margin.Top,
                safeAreaInsets.Right * -1d,
                BackgroundLayout.Margin.Bottom
            );
        }
    }
}
