/*
 * Runs the equipment screen. The constructor builds three tap commands and hands them, with the
 * app data, to an EquipmentViewModel that becomes the binding context. Each command routes
 * navigation through SendCommand. When the screen is shown, it sets the header, loads equipment
 * and then subscribes to blob-download and data-sync messages; OnHide removes both subscriptions.
 * A finished sync reloads the list, a network error shows a toast, and a downloaded blob is opened
 * in an external app.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using RapidServiceRequest.Common;
using RapidServiceRequest.Data;
using RapidServiceRequest.Models;
using RapidServiceRequest.Resx;
using RapidServiceRequest.ViewModels;
using Xamarin.Forms;

namespace RapidServiceRequest.Views.Equipment {

	public partial class EquipmentView : RSRScreenContentView {
		private readonly EquipmentViewModel viewModel;
		private readonly ICommand itemTapCommand;
		private readonly ICommand newRequestTapCommand;
		private readonly ICommand clientsLinkCommand;

		public override string HeaderIcon => "rv_hookup";

		public override string HeaderLabel => AppResources.Equipment;

		public EquipmentView ()
		{
			InitializeComponent();
			itemTapCommand = new Command<EquipmentSize>(item => {
				SendCommand(this, new ShowEquipmentDetailsCommand(item));
			});
			newRequestTapCommand = new Command<EquipmentSize>(item => {
				SendCommand(this, new ShowWorkRequestWizard(item));
			});
			clientsLinkCommand = new Command(() => {
				SendCommand(this, new UICommand(UICommandType.ShowServiceClientsList));
			});
			// The view model receives these commands, so taps on bound items raise navigation from
			// this view rather than from the model.
			BindingContext = viewModel = new EquipmentViewModel(RSRApp.Instance.Data, itemTapCommand, newRequestTapCommand, clientsLinkCommand);
		}

		public override async void OnShown (object sender, UICommand arg)
		{
			base.OnShown(sender, arg);
			SetHeaderFlags(new UIHeaderFlags[] { UIHeaderFlags.BackNone, UIHeaderFlags.ActionProfile });
			// Subscriptions are added only after this await finishes, so messages sent during the
			// first load are not handled here.
			await viewModel.LoadEquipment();
			RSRMessagingCenter.BlobDownloadStateChanged.AddObservableSubscriber(this, BlobDownloadStateChangedAsync);
			RSRMessagingCenter.UserDataSyncing.AddObservableSubscriber(this, userDataSyncCallback);
		}

		public override void OnHide ()
		{
			base.OnHide();
			RSRMessagingCenter.BlobDownloadStateChanged.RemoveObservableSubscriber(this);
			RSRMessagingCenter.UserDataSyncing.RemoveObservableSubscriber(this);
		}

		public override void BackCommandReceived (CommandRouteArg arg)
		{
			// Marking the argument handled stops further routing, so back from this screen always
			// leads to Home.
			arg.Handled = true;
			SendCommand(this, UICommandType.ShowHome);
		}

		private void RadExpander_Category_BindingContextChanged (object sender, EventArgs e)
		{
		}

		private void RadExpander_Size_BindingContextChanged (object sender, EventArgs e)
		{
		}

		private Action<object, UserDataSyncingState> userDataSyncCallback => (sender, state) => {
			// The work is posted to the main thread because it changes bound view-model state and
			// shows dialogs.
			Device.BeginInvokeOnMainThread(async () => {
				if (state == UserDataSyncingState.RefreshNetworkError) {
					viewModel.IsRefreshing = false;
					await App.DialogService.ShowToastDialog(AppResources.NoNetworkErrorMessage);
					return;
				}
				// Other sync states are ignored. IsRefreshing is cleared only after the reload, so
				// the refresh indicator stays on while it runs.
				if (state == UserDataSyncingState.Completed) {
					await viewModel.LoadEquipment();
					viewModel.IsRefreshing = false;
				}
			});
		};

		/// <summary>
		/// Lazy depth-first walk that yields the root first when it matches. It descends only into
		/// Layout&lt;View&gt; containers, so children of other container kinds are skipped.
		/// </summary>
		public static IEnumerable<T> GetControlsOfType<T> (View root) where T : View
		{
			if (root is T control) {
				yield return control;
			}
			if (root is Layout<View> layout) {
				foreach (View child in layout.Children) {
					foreach (T descendant in GetControlsOfType<T>(child)) {
						yield return descendant;
					}
				}
			}
		}

		private void RequestEquipmentSize (object sender, EventArgs e)
		{
			SendCommand(this, UICommandType.ShowRequests);
		}

		private void BlobDownloadStateChangedAsync (object sender, BlobDownloadInfo arg)
		{
			Device.BeginInvokeOnMainThread(async () => {
				// An error is checked before the state, so a failed download never reaches the
				// open call.
				if (arg.ProcessError) {
					await RSRApp.Instance.DialogService.ShowErrorDialogAsync(RSRApp.Instance.Data, AppResources.BlobError_Title, AppResources.BlobError_Message, "");
					return;
				}
				if (arg.DownloadState == BlobDownloadState.Downloading) {
					return;
				}
				if (arg.DownloadState == BlobDownloadState.Downloaded) {
					await ExternalAppHelper.OpenFile(arg.Blob.FullFilePath);
				}
			});
		}
	}
}
