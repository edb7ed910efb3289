/*
 * A three-step password reset screen (username, verification code, new password) that keeps its
 * current step in a view model. The page listens for changes to that step and moves keyboard focus
 * to the matching entry. Both the on-screen back button and the hardware back button walk
 * backwards through the steps before leaving the page. Authentication alerts from the messaging
 * center are shown as dialogs.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.Resx;
using RapidServiceRequest.ViewModels;
using Rg.Plugins.Popup.Extensions;
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace RapidServiceRequest.Views
{
    [DesignTimeVisible(false)]
    public partial class ResetPasswordPage : RSRPage
    {
        /// <summary>
        /// Same instance as the BindingContext, so the XAML bindings and these handlers read and
        /// write one CurrentStep.
        /// </summary>
        private readonly ResetPasswordViewModel viewModel;

        public ResetPasswordPage()
        {
            InitializeComponent();

            var app = RSRApp.Instance;

            BindingContext = viewModel = new ResetPasswordViewModel(app.Data, app.NavigationService);

            // The handler is attached before CurrentStep is set, so any change notification from
            // that assignment already reaches the focus logic.
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
            viewModel.CurrentStep = ResetPasswordViewModel.ResetPasswordStep.Username;

            // Alerts are shown with a single OK button; the page itself is passed as the
            // subscriber.
            RSRMessagingCenter.AuthAlerts.AddObservableSubscriber(this, async (sender, arg) =>
            {
                await DisplayAlert(arg.Title, arg.Message, AppResources.OkCapitalized);
            });
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(viewModel.CurrentStep))
            {
                switch (viewModel.CurrentStep)
                {
                    case ResetPasswordViewModel.ResetPasswordStep.Username:
                        // Unfocusing first means Focus is asked for again even if the entry
                        // already had focus.
                        txb_Username.Unfocus();
                        txb_Username.Focus();
                        break;
                    case ResetPasswordViewModel.ResetPasswordStep.VerificationCode:
                        txb_VerificationCode.Unfocus();
                        txb_VerificationCode.Focus();
                        break;
                    case ResetPasswordViewModel.ResetPasswordStep.Password:
                        txb_Password.Unfocus();
                        txb_Password.Focus();
                        break;
                    // Any other step value leaves focus where it is.
                    default:
                        break;
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Focus always goes to the username entry on appearing, whatever the current step.
            txb_Username.Focus();
        }

        /// <summary>
        /// Steps back one stage at a time, for example Password to VerificationCode to Username,
        /// and only on Username does it leave the page.
        /// </summary>
        private async void BackButton_Clicked(object sender, EventArgs e)
        {
            if (viewModel.CurrentStep == ResetPasswordViewModel.ResetPasswordStep.Username)
            {
                await NavigationService.GoBack();
            }
            else if (viewModel.CurrentStep == ResetPasswordViewModel.ResetPasswordStep.VerificationCode)
            {
                viewModel.CurrentStep = ResetPasswordViewModel.ResetPasswordStep.Username;
            }
            else if (viewModel.CurrentStep == ResetPasswordViewModel.ResetPasswordStep.Password)
            {
                viewModel.CurrentStep = ResetPasswordViewModel.ResetPasswordStep.VerificationCode;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            if (viewModel.CurrentStep == ResetPasswordViewModel.ResetPasswordStep.Username)
            {
                // On the first step the page navigates back itself and returns true, so the
                // platform does not handle the press again.
                NavigationService.GoBack();
                return true;
            }
            else if (viewModel.CurrentStep == ResetPasswordViewModel.ResetPasswordStep.VerificationCode)
            {
                viewModel.CurrentStep = ResetPasswordViewModel.ResetPasswordStep.Username;
            }
            else if (viewModel.CurrentStep == ResetPasswordViewModel.ResetPasswordStep.Password)
            {
                viewModel.CurrentStep = ResetPasswordViewModel.ResetPasswordStep.VerificationCode;
            }
            // For the later steps, returning true consumes the press, so only the step changes and
            // the page stays open.
            return true;
        }

        /// <summary>
        /// Jumps from Username straight to code entry for users who already received a code.
        /// </summary>
        private void AlreadyHaveCodeButton_Clicked(object sender, EventArgs e)
        {
            viewModel.CurrentStep = ResetPasswordViewModel.ResetPasswordStep.VerificationCode;
        }

        protected override void UpdateSafeAreaPaddingForIos(Thickness safeAreaInsets)
        {
            base.UpdateSafeAreaPaddingForIos(safeAreaInsets);
            // Left, top and right padding take the safe-area insets, while the bottom keeps the
            // frame's existing padding.
            MainFrame.Padding = new Thickness(safeAreaInsets.Left, safeAreaInsets.Top, safeAreaInsets.Right, MainFrame.Padding.Bottom);
        }
    }
}
