/*
 * Lists the locally stored service clients and handles add, delete, set-primary and remote sync.
 * Every action is guarded by IsBusy, so only one runs at a time and taps during another are
 * ignored. After add or delete, ReloadServiceClients rebuilds the list from the local table and
 * raises ShowNoPartnersMessage. Exceptions are written to the console and shown as a generic
 * error.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.Data;
using RapidServiceRequest.Dto;
using RapidServiceRequest.Models;
using RapidServiceRequest.Views;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

using LoadingDialogView = RapidServiceRequest.Views.Controls.LoadingDialogView;
using RapidServiceRequest.Resx;

namespace RapidServiceRequest.ViewModels.ServiceClients
{
	public class ScListViewModel : BaseViewModel
	{
		/// <summary>
		/// A single collection instance that stays bound to the view. Reloads pass new contents to
		/// its Replace rather than assigning a new collection.
		/// </summary>
		public RangeEnabledObservableCollectionWithID<ServiceClient> ServiceClientsCollection { get; private set; } = new RangeEnabledObservableCollectionWithID<ServiceClient>();

        public ScListViewModel(AppData appData) : base(appData)
	    {
            AddServiceClientCommand = new Command(async () =>
            {
				await AddServiceClient();
			});
			DeleteServiceClientCommand = new Command(async (object item) =>
			{
				await DeleteServiceClient((ServiceClient)item);
			});
			SetAsPrimaryCommand = new Command(async (object item) =>
			{
				await SwitchPrimary((ServiceClient)item);
			});
		}

		public ICommand RefreshCommand { get; }
		public Command AddServiceClientCommand { get; set; }
        public Command DeleteServiceClientCommand { get; set; }
        public Command SetAsPrimaryCommand { get; set; }
        public Command LinkTapCommand { get; set; }
        /// <summary>
        /// This is computed, so it must be raised by hand after the collection changes;
        /// ReloadServiceClients does that.
        /// </summary>
        public bool ShowNoPartnersMessage => ServiceClientsCollection.Count <= 0;

        private void ReloadServiceClients()
		{
			var serviceClients = appData.ServiceClientTable.GetAllLocal();
			ServiceClientsCollection.Replace(serviceClients);
			OnPropertyChanged("ShowNoPartnersMessage");
		}

        public async Task LoadServiceClients()
        {
			if (IsBusy)
			{
				return;
			}
            IsBusy = true;
            try
            {
                ReloadServiceClients();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex?.Message);
                await DisplayError("");
            }
			finally
			{
				IsBusy = false;
			}
        }

		/// <summary>
		/// The sync call is not awaited here, so IsBusy covers only the call itself. This method
		/// does not reload the list.
		/// </summary>
		public async Task RefreshRemote()
		{
            if (IsBusy)
            {
                return;
            }
			try
			{
				IsBusy = true;
                RSRApp.Instance.SynchronizationProcessor.TrySyncUserData(false, ManualSyncType.ServiceClients);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex?.Message);
                await DisplayError("");
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task AddServiceClient()
		{
			if (IsBusy)
			{
				return;
			}
			IsBusy = true;

			try
			{
				// The list is reloaded only when the dialog reports that a client was added.
				bool isServiceClientAdded = await RSRApp.Instance.DialogService.ShowAddServiceClientDialogAsync(appData);
				if (isServiceClientAdded)
				{
					ReloadServiceClients();
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex?.Message);
				await DisplayError("");
			}
			finally
			{
				IsBusy = false;
			}
		}

        /// <summary>
        /// Does nothing when the client is already primary. After confirmation, it clears IsPrimary
        /// on every listed client marked primary, stores the new primary, then marks it. The list
        /// is not reloaded; the view relies on the items' own flags.
        /// </summary>
        public async Task SwitchPrimary(ServiceClient newPrimary)
        {
            if (IsBusy)
            {
                return;
            }
            if(newPrimary.IsPrimary)
            {
                return;
            }
            IsBusy = true;

            try
            {
                var message = String.Format(AppResources.ServiceClientPrimary_VerifyMessage, newPrimary.DisplayName);
                var isConfirmed = await RSRApp.Instance.DialogService.ShowConfirmationDialogAsync(appData, AppResources.ServiceClientPrimary_VerifyTitle, message);
                if (isConfirmed)
                {
                    foreach (var client in ServiceClientsCollection.Where(r => r.IsPrimary == true))
                    {
						client.IsPrimary = false;
					}
					appData.ServiceClientTable.SetPrimary(newPrimary);
                    newPrimary.IsPrimary = true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex?.Message);
                await DisplayError("");
            }
            finally
            {
                IsBusy = false;
            }
        }

		private async Task DeleteServiceClient(ServiceClient clientToDelete)
		{
			if (IsBusy)
			{
				return;
			}
            IsBusy = true;
            LoadingDialogView loadingDialog = null;

            try
			{
				var isConfirmed = await RSRApp.Instance.DialogService.ShowConfirmationDialogAsync(appData, AppResources.ServiceClientDelete_VerifyTitle, AppResources.ServiceClientDelete_VerifyMessage);
				if (isConfirmed)
				{
                    // Shown only after confirmation, so it stays null when the user declines,
                    // which is why finally uses ?.
                    loadingDialog = await RSRApp.Instance.DialogService.ShowLoadingDialog(AppResources.Deleting);

                    var deleteResult = await appData.ServiceClientTable.DeleteLocalAndRemote(clientToDelete);
					if(deleteResult.IsError)
					{
						// The list is still reloaded after an error result, so the view shows
						// whatever the local table holds after the attempt.
						await DisplayError(deleteResult.MessageID);
					}

					ReloadServiceClients();
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex?.Message);
				await DisplayError("");
			}
			finally
			{
                loadingDialog?.Hide();
				IsBusy = false;
			}
		}
	}
}
