/*
 * Wizard dialog for adding a service client by activation code. CurrentStep picks the visible
 * panel through three IsStep flags. Typing a code stores it in uppercase and starts a background
 * check that changes the entry icon once the code has at least 8 characters.
 * ValidateActivationCode moves to confirmation on a valid code, and AddServiceClient validates
 * again, adds the client locally and remotely, and closes with true. All three share IsBusy, so a
 * tap while a background check runs does nothing.
 */
using System;
using System.Threading.Tasks;
using RapidServiceRequest.Common;
using RapidServiceRequest.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

using RapidServiceRequest.Data;
using RapidServiceRequest.Resx;
using RapidServiceRequest.ViewModels.Dialogs;
using RapidServiceRequest.Views.Controls;
using RapidServiceRequest.Dto;
using RapidServiceRequest.Services;

namespace RapidServiceRequest.ViewModels.ServiceClients
{
    public class ScAddViewModel: BaseDialogViewModel<bool>
    {
        private string activationCode;
        private string serviceClientName;
        private string serviceClientCustomerName;
		/// <summary>
		/// Starts as the first enum member, ChooseEnterOrRequest, so the options panel shows first.
		/// </summary>
		private WizardStep currentStep;

		protected override bool DefaultResult => false;
		private string activationCodeEntryIcon = "code";

        public ScAddViewModel(AppData appData)
            : base(appData)
        {
            PromptForActivationCodeCommand = new Command(() =>
            {
                CurrentStep = WizardStep.EnterActivationCode;
            });
			ValidateActivationCodeCommand = new Command(async () =>
			{
				await ValidateActivationCode();
			});
			AddServiceClientCommand = new Command(async () =>
			{
				await AddServiceClient();
			});
            Title = AppResources.ServiceClientAdd_Title;
        }

        public Command PromptForActivationCodeCommand { get; set; }
		public Command ValidateActivationCodeCommand { get; set; }
		public Command AddServiceClientCommand { get; set; }

		public WizardStep CurrentStep
		{
			get { return currentStep; }
			set
			{
				SetProperty(ref currentStep, value);
				// The step flags are computed, so they are raised on every set.
				OnPropertyChanged("IsStepShowOptions");
				OnPropertyChanged("IsStepEnterActivationCode");
				OnPropertyChanged("IsStepConfirmAdd");
			}
		}

		public bool IsStepShowOptions => currentStep == WizardStep.ChooseEnterOrRequest;
		public bool IsStepEnterActivationCode => currentStep == WizardStep.EnterActivationCode;
		/// <summary>
		/// RequestActivationCode has no flag, so at that step all three read false.
		/// </summary>
		public bool IsStepConfirmAdd => currentStep == WizardStep.ConfirmAddServiceClient;

		public string ActivationCode
        {
            get { return activationCode; }
            set {
                // The code is stored uppercased, so "ab12" becomes "AB12" and the server checks
                // the uppercase text.
                var formattedValue = value?.ToUpper();
                SetProperty(ref activationCode, formattedValue);
                // Setting null only clears the code; every non-null value starts a check that is
                // not awaited.
                if (value != null)
				{
					var textChangeTask = new Task(async () =>
					{
						await ActivationCodeTextChanged();

                    });
					textChangeTask.Start();
				}
			}
        }

		public string ActivationCodeEntryIcon
		{
			get { return activationCodeEntryIcon; }
			set { SetProperty(ref activationCodeEntryIcon, value); }
		}

        public string ServiceClientName
        {
            get { return serviceClientName; }
            set { SetProperty(ref serviceClientName, value); }
        }

        public string ServiceClientCustomerName
        {
            get { return serviceClientCustomerName; }
            set { SetProperty(ref serviceClientCustomerName, value); }
        }

        public enum WizardStep
		{
			ChooseEnterOrRequest,
			EnterActivationCode,
            ConfirmAddServiceClient,
            RequestActivationCode
        }

        public async Task AddServiceClient()
        {
			if (IsBusy)
			{
				return;
			}
			IsBusy = true;

            var loadingDialog = await RSRApp.Instance.DialogService.ShowLoadingDialog(AppResources.Adding);
            try
            {
                if (await IsActivationCodeValidAsync())
				{
					await appData.ServiceClientTable.AddLocalAndRemote(ActivationCode);
					// The dialog closes with true only after the add completes without throwing. A
					// code that fails validation throws instead, and the catch shows the message.
					SetDialogResult(true);
				}
			}
			catch (NoNetworkConnectionException)
			{
				await DisplayError(AppResources.NoNetworkErrorMessage, AppResources.Error);
				return;
			}
            catch (Exception e)
			{
				await DisplayError(e.Message);
				return;
			}
			finally
			{
                // Runs on every path, including the returns in the catch blocks.
                loadingDialog.Hide();
                IsBusy = false;
			}
        }

		public async Task ValidateActivationCode()
		{
			if(IsBusy)
			{
				return;
			}
			IsBusy = true;

            var loadingDialog = await RSRApp.Instance.DialogService.ShowLoadingDialog(AppResources.Validating);

			try
			{
				// IsActivationCodeValidAsync either returns true or throws, so an invalid code
				// reaches a catch and the step stays unchanged.
				if (await IsActivationCodeValidAsync())
				{
					CurrentStep = WizardStep.ConfirmAddServiceClient;
				}
			}
			catch (NoNetworkConnectionException)
			{
				await DisplayError(AppResources.NoNetworkErrorMessage, AppResources.Error);
				return;
			}
            catch (Exception e)
			{
				await DisplayError(e.Message);
				return;
			}
			finally
			{
                loadingDialog.Hide();
                IsBusy = false;
			}
        }

		public async Task ActivationCodeTextChanged()
		{
			// While busy, the text change is dropped, so the icon can reflect an earlier code.
			if (IsBusy)
			{
				return;
			}
			IsBusy = true;

			string icon = "code";

			// Codes under 8 characters set the default icon without a server call; a 7-character
			// code keeps "code".
			if (ActivationCode.Length < 8)
			{
				ActivationCodeEntryIcon = icon;
				IsBusy = false;
				return;
			}
			// On an exception the catch returns, but finally still runs with icon unchanged, so an
			// invalid or failed code shows "code" and releases IsBusy.
			try
			{
				if (await IsActivationCodeValidAsync())
				{
					icon = "done";
				}
			}
			catch
			{
				return;
			}
			finally
			{
				ActivationCodeEntryIcon = icon;
				IsBusy = false;
			}
		}

		/// <summary>
		/// Never returns false: success returns true, and a null or error response throws. For an
		/// error response, the exception message is the server's MessageID, which callers show to
		/// the user. On success it also fills the names shown on the confirmation step.
		/// </summary>
		private async Task<bool> IsActivationCodeValidAsync()
		{
			bool isValid = false;

			ValidateActivationCodeDto validateActivationCodeResponse = await appData.ServiceClientTable.ValidateActivationCode(ActivationCode);

			if (validateActivationCodeResponse == null)
			{
				throw new Exception();
			}
			if (validateActivationCodeResponse.IsError)
			{
				throw new Exception(validateActivationCodeResponse.MessageID);
			}

			ServiceClientName = validateActivationCodeResponse.ClientName;
			ServiceClientCustomerName = validateActivationCodeResponse.CustomerName;
			isValid = true;

			return isValid;
		}
	}
}
