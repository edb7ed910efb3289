/*
 * Runs the profile edit screen. It binds a view model built from the app data, and gives it a
 * fresh copy of the logged user each time the screen is shown. The back command goes through the
 * shared full-screen back handling, and the header action saves the copy, closing the screen only
 * when the save succeeds.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.Resx;
using RapidServiceRequest.ViewModels.Profile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileEditView : RSRScreenContentView
    {
        private readonly ProfileEditViewModel viewModel;

        public override string HeaderIcon => "person";

        public override string HeaderLabel => AppResources.ProfileEdit_Title;

        public ProfileEditView()
        {
            InitializeComponent();
            // The same instance serves as binding source and as the field the handlers use.
            BindingContext = viewModel = new ProfileEditViewModel(this, RSRApp.Instance.Data);
        }

        public override void OnShown(object sender, UICommand arg)
        {
            base.OnShown(sender, arg);

            // always clone the logged user otw UI will render the changes, even those that were not saved
            var clone = RSRApp.Instance.Data.LoggedUser.Clone();
            viewModel.User = clone;
        }

        public override void BackCommandReceived(CommandRouteArg arg)
        {
            ProcessFullScreenBackCommandInternal(viewModel, arg);
        }

        public override async void HeaderActionTapCommandReceived(HeaderActionTapCommandArg arg)
        {
            // This is set before the await, so the caller sees it before this async void method
            // yields.
            arg.Handled = true;

            var isSuccessful = await viewModel.TrySaveUser();
            // If the save fails, the screen stays open and the edited copy is kept.
            if (isSuccessful)
                HideViewOnFullScreen(this, this, null);
        }
    }
}
