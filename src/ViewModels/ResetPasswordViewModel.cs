/*
 * Drives a three-step password reset. A username requests a verification code, the code returns a
 * user ID, and a new password is then sent for that ID. CurrentStep advances only after a
 * non-null, non-error response and decides which of the three forms is shown. Each input setter
 * also raises the matching form-valid flag, so bindings see the new value. Remote steps map a null
 * response to the generic error and an error response to its message ID.
 */
using System;
using System.Threading.Tasks;
using RapidServiceRequest.Common;
using RapidServiceRequest.Data;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Resx;
using RapidServiceRequest.Services;
using Xamarin.Forms;

namespace RapidServiceRequest.ViewModels
{
    public class ResetPasswordViewModel : BaseViewModel
    {
        public Command RequestVerificationCodeCommand { get; set; }
        public Command VerifyCodeCommand { get; set; }
        public Command ResendCodeCommand { get; set; }
        public Command ChangePasswordCommand { get; set; }
        public Command ShowSupportDialogCommand { get; set; }

        /// <summary>
        /// Numbered from 1, so the field's default value 0 matches no step and all three Show flags
        /// read false until CurrentStep is assigned.
        /// </summary>
        public enum ResetPasswordStep
        {
            Username = 1,
            VerificationCode = 2,
            Password = 3
        }

        private readonly INavigationService navigation;

        private String verificationCode;
        public String VerificationCode
        {
            get => verificationCode;
            set
            {
                SetProperty(ref verificationCode, value);
                // VerificationCodeFormValid is computed from this field, so it needs its own
                // change notice.
                OnPropertyChanged(nameof(VerificationCodeFormValid));
            }
        }

        private String username;
        public String Username
        {
            get => username;
            set
            {
                SetProperty(ref username, value);
                OnPropertyChanged(nameof(RequestVerificationCodeFormValid));
            }
        }

        private ResetPasswordStep currentStep;
        public ResetPasswordStep CurrentStep
        {
            get => currentStep;
            set
            {
                // All three Show flags depend on the step, so each one gets a notice whenever the
                // step is set.
                SetProperty(ref currentStep, value);
                OnPropertyChanged(nameof(ShowUsernameForm));
                OnPropertyChanged(nameof(ShowVerificationCodeForm));
                OnPropertyChanged(nameof(ShowResetPasswordForm));
                OnPropertyChanged(nameof(CurrentStep));
            }
        }

        private string password;
        public string Password
        {
            get => password;
            set
            {
                SetProperty(ref password, value);
                OnPropertyChanged(nameof(ResetPasswordFormValid));


            }
        }

        private string confirmPassword;
        public string ConfirmPassword
        {
            get => confirmPassword;
            set
            {
                SetProperty(ref confirmPassword, value);
                OnPropertyChanged(nameof(ResetPasswordFormValid));
            }
        }

        /// <summary>
        /// Zero until ExecuteVerifyCodeCommand succeeds. The change-password call sends whatever
        /// value is held here.
        /// </summary>
        private int userID;

        private bool PasswordVisited;
        private bool ConfirmPasswordVisited;

        public bool RequestVerificationCodeFormValid => username.IsNullOrWhitespace() == false;
        public bool VerificationCodeFormValid => verificationCode.IsNullOrWhitespace() == false;

        public bool ShowUsernameForm => currentStep == ResetPasswordStep.Username;
        public bool ShowVerificationCodeForm => currentStep == ResetPasswordStep.VerificationCode;
        public bool ShowResetPasswordForm => currentStep == ResetPasswordStep.Password;

        /// <summary>
        /// While its visited flag is false, each of these reports true whatever the text. Once the
        /// flag is set, it applies the password rule or the non-blank match check.
        /// </summary>
        public bool PasswordValid => PasswordVisited == false || Password.IsPasswordValid();
        public bool ConfirmPasswordValid => ConfirmPasswordVisited == false || (ConfirmPassword.IsNullOrWhitespace() == false && Password == ConfirmPassword);
        /// <summary>
        /// Ignores the visited flags: both fields must be non-blank, Password must pass
        /// IsPasswordValid, and the two must match exactly. The comparison is case-sensitive, so
        /// Secret1 and secret1 fail.
        /// </summary>
        public bool ResetPasswordFormValid => Password.IsNullOrWhitespace() == false && ConfirmPassword.IsNullOrWhitespace() == false && Password.IsPasswordValid() && Password == ConfirmPassword;


        public ResetPasswordViewModel(AppData appData, INavigationService navigation) : base(appData)
        {
            this.navigation = navigation;
            userID = 0;
            RequestVerificationCodeCommand = new Command( async () => await ExecuteRequestVerificationCodeCommand());
            ResendCodeCommand = new Command(async () => await ExecuteResendVerificationCodeCommand());
            VerifyCodeCommand = new Command(async () => await ExecuteVerifyCodeCommand());
            ChangePasswordCommand = new Command(async () => await ExecuteChangePasswordCommand());
            ShowSupportDialogCommand = new Command(async () => await ShowSupportDialog());
        }

        private async Task ExecuteRequestVerificationCodeCommand()
        {
            // Shown before the try, so the finally block hides it on success, on either early
            // return and on any exception.
            var loadingDialog = await RSRApp.Instance.DialogService.ShowLoadingDialog(AppResources.RequestProcessment);
            try
            {
                var response = await appData.AuthenticationRemoteService.RequestVerificationCode(username);

                if (response == null)
                {
                    await DisplayError();
                    return;
                }

                if (response.IsError)
                {
                    await DisplayError(response.MessageID);
                    return;
                }

                // Reached only on a non-null, non-error response. Any failure leaves the step at
                // Username so the request can be retried.
                CurrentStep = ResetPasswordStep.VerificationCode;
            }
            catch (NoNetworkConnectionException)
            {
                await DisplayError(AppResources.NoNetworkErrorMessage, AppResources.Error);
            }
            catch (Exception ex)
            {
                await DisplayError(ex.Message);
            }
            finally
            {
                loadingDialog.Hide();
            }
        }

        private async Task ExecuteVerifyCodeCommand()
        {
            var loadingDialog = await RSRApp.Instance.DialogService.ShowLoadingDialog(AppResources.RequestProcessment);
            try
            {
                // The code is upper-cased before sending, so lower-case input is sent the same as
                // upper-case input. A null code throws here and is shown through the general
                // handler.
                var response = await appData.AuthenticationRemoteService.VerifyVerificationCode(Username, VerificationCode.ToUpper());

                if (response == null)
                {
                    await DisplayError();
                    return;
                }

                if (response.IsError)
                {
                    await DisplayError(response.MessageID);
                    return;
                }

                // The returned user ID is kept for ExecuteChangePasswordCommand, which sends it
                // with the new password.
                userID = response.UserID;
                CurrentStep = ResetPasswordStep.Password;
            }
            catch (Exception ex)
            {
                await DisplayError(ex.Message);
            }
            finally
            {
                loadingDialog.Hide();
            }
        }

        /// <summary>
        /// Asks for the code again without changing the step and without a loading dialog;
        /// exceptions are shown as errors.
        /// </summary>
        private async Task ExecuteResendVerificationCodeCommand()
        {
            try
            {
                var response = await appData.AuthenticationRemoteService.RequestVerificationCode(username);

                if (response == null)
                {
                    await DisplayError();
                    return;
                }

                if (response.IsError)
                {
                    await DisplayError(response.MessageID);
                    return;
                }
            }
            catch (NoNetworkConnectionException)
            {
                await DisplayError(AppResources.NoNetworkErrorMessage, AppResources.Error);
            }
            catch (Exception ex)
            {
                await DisplayError(ex.Message);
            }
        }

        private async Task ExecuteChangePasswordCommand()
        {
            var loadingDialog = await RSRApp.Instance.DialogService.ShowLoadingDialog(AppResources.RequestProcessment);
            try
            {
                // Sends the user ID from the verify step together with the new password.
                // ConfirmPassword is used only in validation and is not sent.
                var response = await appData.AuthenticationRemoteService.UpdatePassword(userID,Password);

                if (response == null)
                {
                    await DisplayError();
                    return;
                }

                if (response.IsError)
                {
                    await DisplayError(response.MessageID);
                    return;
                }

                // Hidden before the confirmation dialog is awaited, so the two dialogs are not on
                // screen together. The IsVisible check in finally then avoids a second Hide.
                loadingDialog.Hide();
                await RSRApp.Instance.DialogService.ShowOkayDialogAsync(appData, AppResources.PasswordUpdated_Title, AppResources.PasswordUpdated_Message);
                // Navigation to the auth page runs only after the confirmation dialog task
                // completes.
                await navigation.NavigateAsync(
                            AppPageKey.AuthPage,
                            TransitionType.SlideFromRight,
                            true);
            }
            catch (Exception ex)
            {
                await DisplayError(ex.Message);
            }
            finally
            {
                if(loadingDialog.IsVisible)
                    loadingDialog.Hide();
            }
        }

        public async Task ShowSupportDialog()
        {
            // The IsBusy guard drops repeated taps while the support dialog is being shown. IsBusy
            // is reset in finally even if showing the dialog fails.
            if (IsBusy) return;

            IsBusy = true;
            try
            {
                await RSRApp.Instance.DialogService.ShowSupportDialog(appData);
            }
            catch
            {
                await DisplayError();
            }
            finally
            {
                IsBusy = false;
            }

        }
    }
}
