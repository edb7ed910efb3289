/*
 * A sign-in and sign-up page that binds to an AuthViewModel built from the app's data and shows
 * alerts from the auth messaging channel as dialogs. When a field gains focus, its hint is shown
 * and the logo shrinks. When a field loses focus, the hint closes and the matching sign-up field
 * is validated. Container width and logo visibility follow the orientation: 600 wide in landscape,
 * 400 otherwise. Login and sign-up taps hide the keyboard and run the view-model command on the
 * main thread. On success, the root page is replaced with the main page.
 */
using System;
using System.ComponentModel;
using RapidServiceRequest.Common;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Resx;
using RapidServiceRequest.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RapidServiceRequest.Views.Auth
{
    [DesignTimeVisible(false)]
    public partial class AuthPage : RSRPage
    {
        /// <summary>
        /// The view model is kept in a field as well as in BindingContext, so handlers can call its
        /// validators and commands directly.
        /// </summary>
        private readonly AuthViewModel viewModel;

        public AuthPage()
        {
            InitializeComponent();

            var app = RSRApp.Instance;
            BindingContext = viewModel = new AuthViewModel(app.Data);

            // The subscription is registered with this page as its owner, and each message is
            // shown with its title, its text and an OK button.
            RSRMessagingCenter.AuthAlerts.AddObservableSubscriber(this, async (object sender, MessageWithTitle arg) =>
            {
                await this.DisplayAlert(arg.Title, arg.Message, AppResources.OkCapitalized);
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The key check means SignInUsername is only overwritten when a username was saved
            // earlier, so the null default is never applied to the field.
            if (Preferences.ContainsKey("last_used_username"))
            {
                var lastUsedUsername = Preferences.Get("last_used_username", null);
                viewModel.SignInUsername = lastUsedUsername;
            }

            if (App.Orientation == Orientation.Landscape)
            {
                Container.WidthRequest = 600;
            }
            else
            {
                Container.WidthRequest = 400;
            }
        }

        void InputField_Focused(object sender, FocusEventArgs e)
        {
            // The hint is read from the sending entry, so the cast throws if a handler is attached
            // to a control that is not a RadEntry.
            var hintText = AuthRadEntry.GetHint((Telerik.XamarinForms.Input.RadEntry)sender);
            if (!hintText.IsNullOrWhitespace())
            {
                HintText.Text = hintText;

                // The logo shrink and hint fade-in run only when the hint first opens, so moving
                // between two fields that both have hints just swaps the text.
                if (!HintContainer.IsVisible)
                {
                    HintContainer.IsVisible = true;
                    LogoImage.ScaleTo(0.50, 250);
                    HintContainer.FadeTo(1, 250);
                }

                // In landscape the logo is hidden entirely while a hint shows, while in portrait
                // it stays visible at half scale.
                if (App.Orientation == Orientation.Landscape)
                {
                    LogoImage.IsVisible = false;
                }
                else
                {
                    LogoImage.IsVisible = true;
                }
            }
            else
            {
                // Focusing a field with no hint text closes an open hint and restores the logo to
                // full visibility and full scale.
                if (HintContainer.IsVisible)
                {
                    HintContainer.FadeTo(0, 250);
                    HintContainer.IsVisible = false;
                    LogoImage.IsVisible = true;
                    LogoImage.ScaleTo(1, 250);
                }
            }
        }

        void InputField_Unfocused(object sender, FocusEventArgs e)
        {
            // Sign-in fields are not validated on blur, while each sign-up field has its own
            // validator, and the phone number and country code share one.
            if (sender == SignInUsername || sender == SignInPassword)
            {
                // no-op
            }
            else if (sender == SignUpFirstName)
            {
                viewModel.ValidateFirstNameField();
            }
            else if (sender == SignUpLastName)
            {
                viewModel.ValidateLastNameField();
            }
            else if (sender == SignUpEmail)
            {
                viewModel.ValidateEmailField();
            }
            else if (sender == SignUpPhone || sender == SignUpPhoneCountryCode)
            {
                viewModel.ValidatePhoneField();
            }
            else if (sender == SignUpUsername)
            {
                viewModel.ValidateUsernameField();
            }
            else if (sender == SignUpCompany)
            {
                viewModel.ValidateCompanyField();
            }
            else if (sender == SignUpPassword)
            {
                viewModel.ValidatePasswordField();
            }
            else if (sender == SignUpConfirmPassword)
            {
                viewModel.ValidateConfirmPasswordField();
            }

            // Whichever field lost focus, an open hint is closed, its text is cleared and the logo
            // is restored.
            if (HintContainer.IsVisible)
            {
                HintContainer.FadeTo(0, 250);
                HintText.Text = string.Empty;
                HintContainer.IsVisible = false;
                LogoImage.IsVisible = true;
                LogoImage.ScaleTo(1, 250);
            }
        }

        protected override void OnOrientationChanged(Orientation orientation)
        {
            base.OnOrientationChanged(orientation);

            if (orientation == Orientation.Landscape)
            {
                Container.WidthRequest = 600;

                // Switching to landscape hides the logo only while a hint is open, which matches
                // the focus handler, while portrait always shows it.
                if (HintContainer.IsVisible)
                {
                    LogoImage.IsVisible = false;
                }
            }
            else
            {
                Container.WidthRequest = 400;
                LogoImage.IsVisible = true;
            }
        }

        async void ForgotPasswordButton_Clicked(object sender, EventArgs e)
        {
            await RSRApp.Instance.NavigationService.NavigateAsync(
                AppPageKey.ResetPasswordPage,
                TransitionType.SlideFromRight
            );
        }

        void LoginButton_OnTapped(object sender, EventArgs e)
        {
            App.HideKeyboard();

            // The handler returns at once, and the awaited command and any root-page swap then run
            // inside this main-thread callback.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // The root page is replaced only when the command reports success, and a false
                // result leaves the user on this page.
                if (await viewModel.ExecuteLoginCommand())
                {
                    RSRApp.Instance.SetRootPage(AppPageKey.MainPage);
                }
            });
        }

        void SignUpButton_OnTapped(object sender, EventArgs e)
        {
            App.HideKeyboard();

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                if (await viewModel.ExecuteSignUpCommand())
                {
                    RSRApp.Instance.SetRootPage(AppPageKey.MainPage);
                }
            });
        }

        protected override void UpdateSafeAreaPaddingForIos(Thickness safeAreaInsets)
        {
            base.UpdateSafeAreaPaddingForIos(safeAreaInsets);
            // After the base update, the iOS safe-area insets become the padding of MainContainer,
            // one side each.
            MainContainer.Padding = new Thickness(
                safeAreaInsets.Left,
                safeAreaInsets.Top,
                safeAreaInsets.Right,
                safeAreaInsets.Bottom
            );
        }
    }
}
