/*
 * Read-only profile summary. LoadData copies the logged user's name, email and phone, and the
 * primary service client's contractor name, into bindable strings. ShowSupportCommand opens the
 * support dialog, and IsBusy stays set until the dialog task completes, so repeated taps open it
 * once.
 */
using System;
using System.Threading.Tasks;
using RapidServiceRequest.Data;
using RapidServiceRequest.Views;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Resx;
using RapidServiceRequest.Models;

using LoadingDialogView = RapidServiceRequest.Views.Controls.LoadingDialogView;

using Xamarin.Forms;

namespace RapidServiceRequest.ViewModels.Profile
{
	public class ProfileViewModel: BaseViewModel
	{
        private string name;
        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        private string email;
        public string Email
        {
            get => email;
            set => SetProperty(ref email, value);
        }

        private string phone;
        public string Phone
        {
            get => phone;
            set => SetProperty(ref phone, value);
        }

        private string company;
        public string Company
        {
            get => company;
            set => SetProperty(ref company, value);
        }

        public Command ShowSupportCommand { get; set; }

        public ProfileViewModel(AppData appData) : base(appData)
        {
            ShowSupportCommand = new Command(async () =>
            {
                await ShowSupportDialog();
            });
        }

        public void LoadData()
        {
            // Name joins first and last name with a space. A null part concatenates as empty, so
            // "Ann" and null give "Ann ". Company is null when there is no primary client.
            var user = appData.LoggedUser;
            var serviceClient = appData.ServiceClientTable.GetPrimary();
            Name = user.FirstName + " " + user.LastName;
            Email = user.Email;
            Phone = user.Phone;
            Company = serviceClient?.ContractorName;
        }

        public async Task ShowSupportDialog()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                await RSRApp.Instance.DialogService.ShowSupportDialog(appData);
            }
            catch
            {
                // Any failure while showing the dialog is shown as a generic error; finally then
                // clears IsBusy.
                await DisplayError("");
            }
            finally
            {
                IsBusy = false;
            }
        }
	}
}
