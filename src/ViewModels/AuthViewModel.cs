/*
 * Holds the sign-in and sign-up form state for the auth screens and turns it into validity flags,
 * server calls and error dialogs. Each field setter stores its value and then raises the matching
 * form-wide flag, SignInFormValid or SignUpFormValid, so a bound button can follow it. Per-field
 * error flags stay true until the matching Validate…Field method marks the field visited, and only
 * those methods raise them. Sign-up creates the account through the remote service and then logs
 * in through appData, all under IsBusy.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using RapidServiceRequest.Common;
using RapidServiceRequest.Data;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Resx;
using RapidServiceRequest.Services;
using RapidServiceRequest.Views.Auth;
using RapidServiceRequest.Views.Controls;
using Xamarin.Forms;

namespace RapidServiceRequest.ViewModels
{
	public class AuthViewModel : BaseViewModel
	{
		/// <summary>
		/// The country code starts at "+1", so the regex in IsSignUpPhoneValid never gets a null
		/// code before the user picks one.
		/// </summary>
		public AuthViewModel(AppData appData) : base(appData)
		{
			SignUpPhoneCountryCode = "+1"; //by default to US
			CancelSignUpCommand = new Command(() => ExecuteCancelSignUpCommand());
		}

		public Command CancelSignUpCommand { get; set; }

		private string signInUsername;
		public string SignInUsername
		{
			get => signInUsername;
			set
			{
				SetProperty(ref signInUsername, value);
				// SignInFormValid is computed, so nothing else would tell a binding it changed. It
				// is raised even when SetProperty found the value unchanged.
				OnPropertyChanged(nameof(SignInFormValid));
			}
		}

		private string signInPassword;
		public string SignInPassword
		{
			get => signInPassword;
			set
			{
				SetProperty(ref signInPassword, value);
				OnPropertyChanged(nameof(SignInFormValid));
			}
		}

		/// <summary>
		/// IsNullOrWhitespace is called as an extension on the properties, so it is given null
		/// before anything is typed.
		/// </summary>
		public bool SignInFormValid => !SignInUsername.IsNullOrWhitespace() &&
									   !SignInPassword.IsNullOrWhitespace();


		private string signUpFirstName;
		public string SignUpFirstName
		{
			get => signUpFirstName;
			set
			{
				SetProperty(ref signUpFirstName, value);
				OnPropertyChanged(nameof(SignUpFormValid));
			}
		}

		private string signUpLastName;
		public string SignUpLastName
		{
			get => signUpLastName;
			set
			{
				SetProperty(ref signUpLastName, value);
				OnPropertyChanged(nameof(SignUpFormValid));
			}
		}

		private string signUpUsername;
		public string SignUpUsername
		{
			get => signUpUsername;
			set
			{
				SetProperty(ref signUpUsername, value);
				OnPropertyChanged(nameof(SignUpFormValid));
			}
		}

		private string signUpCompany;
		public string SignUpCompany
		{
			get => signUpCompany;
			set
			{
				SetProperty(ref signUpCompany, value);
				OnPropertyChanged(nameof(SignUpFormValid));
			}
		}

		private string signUpPhoneCountryCode;
		public string SignUpPhoneCountryCode
		{
			get => signUpPhoneCountryCode;
			set
			{
				SetProperty(ref signUpPhoneCountryCode, value);
				OnPropertyChanged(nameof(SignUpFormValid));
			}
		}

		private string signUpPhone;
		public string SignUpPhone
		{
			get => signUpPhone;
			set
			{
				SetProperty(ref signUpPhone, value);
				OnPropertyChanged(nameof(SignUpFormValid));
			}
		}

		private string signUpEmail;
		public string SignUpEmail
		{
			get => signUpEmail;
			set
			{
				SetProperty(ref signUpEmail, value);
				OnPropertyChanged(nameof(SignUpFormValid));
			}
		}

		private string signUpPassword;
		public string SignUpPassword
		{
			get => signUpPassword;
			set
			{
				SetProperty(ref signUpPassword, value);
				OnPropertyChanged(nameof(SignUpFormValid));
			}
		}

		private string signUpConfirmPassword;
		public string SignUpConfirmPassword
		{
			get => signUpConfirmPassword;
			set
			{
				SetProperty(ref signUpConfirmPassword, value);
				OnPropertyChanged(nameof(SignUpFormValid));
			}
		}

		/// <summary>
		/// Each field check reports valid while its visited flag is false, so no error shows before
		/// its Validate…Field method runs. After that it needs a non-blank value.
		/// </summary>
		public bool SignUpFirstNameValid => !SignUpFirstNameVisited || !SignUpFirstName.IsNullOrWhitespace();
		public bool SignUpLastNameValid => !SignUpLastNameVisited || !SignUpLastName.IsNullOrWhitespace();
		public bool SignUpUsernameValid => !SignUpUsernameVisited || !SignUpUsername.IsNullOrWhitespace();
		public bool SignUpCompanyValid => !SignUpCompanyVisited || !SignUpCompany.IsNullOrWhitespace();
		public bool SignUpEmailValid => !SignUpEmailVisited ||
										(!SignUpEmail.IsNullOrWhitespace() && IsSignUpEmailValid());
		public bool IsSignUpEmailValid() => ValidationUtil.IsEmailValid(SignUpEmail);
		public bool SignUpPhoneValid => !SignUpPhoneVisited || (!SignUpPhone.IsNullOrWhitespace() && IsSignUpPhoneValid());

		/// <summary>
		/// The code must be "+" followed by one to three digits, with no leading zero. Code and
		/// number are then checked together: after an optional "+" comes a non-zero digit and 1–14
		/// more digits. For example, "+44" plus "2071234567" gives "+442071234567" and passes,
		/// while "+1234" fails the first test.
		/// </summary>
		public bool IsSignUpPhoneValid()
		{
			if (!Regex.IsMatch(SignUpPhoneCountryCode, @"^\+[1-9][0-9]{0,2}$"))
			{
				return false;
			}

			if (!Regex.IsMatch(SignUpPhoneCountryCode + SignUpPhone, @"^\+?[1-9]\d{1,14}$"))
			{
				return false;
			}

			return true;
		}

		public bool SignUpPasswordValid => !SignUpPasswordVisited || ValidationUtil.IsPasswordValid(SignUpPassword);

		public bool SignUpConfirmPasswordValid =>
			!SignUpConfirmPasswordVisited ||
			(!SignUpConfirmPassword.IsNullOrWhitespace() && SignUpPassword == SignUpConfirmPassword);


		/// <summary>
		/// The checks are joined with &amp;&amp;, so they stop at the first one that fails. The
		/// blank-phone check therefore runs before the regexes, and the blank-email check before
		/// ValidationUtil. SignUpEmailValid also depends on the email visited flag.
		/// </summary>
		public bool SignUpFormValid => !SignUpFirstName.IsNullOrWhitespace() &&
									   !SignUpLastName.IsNullOrWhitespace() &&
									   !SignUpEmail.IsNullOrWhitespace() &&
									   IsSignUpEmailValid() &&
									   !SignUpPhone.IsNullOrWhitespace() &&
									   IsSignUpPhoneValid() &&
									   !SignUpUsername.IsNullOrWhitespace() &&
									   !SignUpCompany.IsNullOrWhitespace() &&
									   !SignUpPassword.IsNullOrWhitespace() &&
									   !SignUpConfirmPassword.IsNullOrWhitespace() &&
									   ValidationUtil.IsPasswordValid(SignUpPassword) &&
									   SignUpPassword == SignUpConfirmPassword &&
									   SignUpEmailValid;

		/// <summary>
		/// The password is copied and the field cleared before awaiting the login, so the box is
		/// empty whatever the result. The loading dialog is hidden once LoginAsync returns, whether
		/// or not it succeeded.
		/// </summary>
		public async Task<bool> ExecuteLoginCommand()
		{
			if (!SignInFormValid) return false;

			LoadingDialogView loadingDialog = await RSRApp.Instance.DialogService.ShowLoadingDialog(AppResources.SigningIn);

			string username = SignInUsername;
			string password = SignInPassword;

			SignInPassword = string.Empty; //clear password field

			bool isLoggedIn = await LoginAsync(username, password);

			loadingDialog.Hide();

			return isLoggedIn;
		}

		/// <summary>
		/// Checks IsBusy first, so a second tap during a request returns false with no dialog.
		/// </summary>
		public async Task<bool> ExecuteSignUpCommand()
		{
			if (IsBusy) return false;
			if (!SignUpFormValid) return false;

			IsBusy = true;
			bool isUserCreated = false;
			try
			{
				// The phone goes to the server with its country code, as it was validated.
				var userDto = await appData.AuthenticationRemoteService.SignupUser(SignUpUsername, SignUpPassword,
					SignUpFirstName, SignUpLastName, SignUpEmail, SignUpPhoneCountryCode + SignUpPhone, SignUpCompany);

				if (userDto == null)
				{
					await DisplayError();
					return false;
				}

				if (userDto.IsError)
				{
					await DisplayError(userDto.MessageID);
					return false;
				}

				// Calls appData.LoginAsync directly rather than LoginAsync. IsBusy is already true
				// at this point, so LoginAsync would return false at once.
				var loggedUser = await appData.LoginAsync(SignUpUsername, SignUpPassword);
				if (loggedUser == null)
				{
					await DisplayError();
					return false;
				}

				if (loggedUser.IsError)
				{
					await DisplayError(loggedUser.MessageID);
					return false;
				}

				isUserCreated = true;
			}
			catch (NoNetworkConnectionException e)
			{
				await DisplayError(AppResources.NoNetworkErrorMessage, AppResources.Error);
			}
			catch (Exception e)
			{
				await DisplayError();
			}
			finally
			{
				IsBusy = false;
			}

			return isUserCreated;
		}

		/// <summary>
		/// Blanks the text fields through their setters, so SignUpFormValid is raised for each. The
		/// country code and the visited flags are left as they are.
		/// </summary>
		private void ExecuteCancelSignUpCommand()
		{
			SignUpFirstName = string.Empty;
			SignUpLastName = string.Empty;
			SignUpUsername = string.Empty;
			SignUpPassword = string.Empty;
			SignUpEmail = string.Empty;
			SignUpPhone = string.Empty;
			SignUpCompany = string.Empty;
			SignUpConfirmPassword = string.Empty;
		}

		/// <summary>
		/// Returns false without a dialog when another request holds IsBusy. In every other case
		/// IsBusy is reset in finally, including early returns and exceptions.
		/// </summary>
		async Task<bool> LoginAsync(string username, string password)
		{
			if (IsBusy) return false;

			IsBusy = true;
			bool isLoggedIn = false;
			try
			{
				var loggedUser = await appData.LoginAsync(username, password);
				if (loggedUser == null)
				{
					await DisplayError();
					return false;
				}

				if (loggedUser.IsError)
				{
					await DisplayError(loggedUser.MessageID);
					return false;
				}

				isLoggedIn = true;
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex?.Message);
				await DisplayError();
			}
			finally
			{
				IsBusy = false;
			}

			return isLoggedIn;
		}


		/// <summary>
		/// Each flag is set by its Validate…Field method and gates the matching …Valid property.
		/// </summary>
		private bool SignUpFirstNameVisited;
		private bool SignUpLastNameVisited;
		private bool SignUpUsernameVisited;
		private bool SignUpCompanyVisited;
		private bool SignUpEmailVisited;
		private bool SignUpPhoneVisited;
		private bool SignUpPasswordVisited;
		private bool SignUpConfirmPasswordVisited;

		/// <summary>
		/// Marks the field visited and raises its …Valid property, so the view re-reads it and can
		/// show an error if the value is blank.
		/// </summary>
		public void ValidateFirstNameField()
		{
			SignUpFirstNameVisited = true;
			OnPropertyChanged(nameof(SignUpFirstNameValid));
		}

		public void ValidateLastNameField()
		{
			SignUpLastNameVisited = true;
			OnPropertyChanged(nameof(SignUpLastNameValid));
		}

		public void ValidateEmailField()
		{
			SignUpEmailVisited = true;
			OnPropertyChanged(nameof(SignUpEmailValid));
		}

		public void ValidatePhoneField()
		{
			SignUpPhoneVisited = true;
			OnPropertyChanged(nameof(SignUpPhoneValid));
		}

		public void ValidateUsernameField()
		{
			SignUpUsernameVisited = true;
			OnPropertyChanged(nameof(SignUpUsernameValid));
		}

		public void ValidateCompanyField()
		{
			SignUpCompanyVisited = true;
			OnPropertyChanged(nameof(SignUpCompanyValid));
		}

		public void ValidatePasswordField()
		{
			SignUpPasswordVisited = true;
			OnPropertyChanged(nameof(SignUpPasswordValid));
		}

		public void ValidateConfirmPasswordField()
		{
			SignUpConfirmPasswordVisited = true;
			OnPropertyChanged(nameof(SignUpConfirmPasswordValid));
		}
	}
}
