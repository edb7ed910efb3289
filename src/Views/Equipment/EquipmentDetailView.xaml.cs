/*
 * Shows the details of one piece of equipment and lets the user open its PDF files or start a work
 * request for it. OnShown takes the equipment from a ShowEquipmentDetailsCommand and subscribes to
 * blob download updates, and OnHide removes that subscription. Tapping a PDF opens it at once if
 * it is already downloaded; otherwise it marks the item as downloading and asks the data layer for
 * the blob. BlobDownloadStateChanged then clears the indicator and either opens the finished file
 * or shows an error dialog.
 */
using System;
using System.Linq;
using RapidServiceRequest.Common;
using RapidServiceRequest.Data;
using RapidServiceRequest.ViewModels.Equipment;
using RapidServiceRequest.Views.Controls;
using RapidServiceRequest.Views.Equipment;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.Equipment
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EquipmentDetailView : RSRScreenContentView
	{
		readonly EquipmentDetailViewModel viewModel;

		/// <summary>
		/// Stops repeat taps while PdfFile_Tapped is running; every return path in that method
		/// resets it.
		/// </summary>
		bool loadingPdf;

		public EquipmentDetailView() 
		{
			InitializeComponent();

			// The lambda reads viewModel only when invoked, after this assignment, so it can pass
			// the current Equipment together with the client looked up locally by ClientID.
			BindingContext = viewModel = new EquipmentDetailViewModel(RSRApp.Instance.Data, 
								 new Command<EquipmentClientViewModel>((serviceClient) =>
								 {
									 var client = App.Data.ServiceClientTable.FindLocal(serviceClient.ClientID);
									 SendCommand(this, new ShowWorkRequestWizard(client, viewModel.Equipment));
								 }));			
		}

		public override string HeaderIcon => "rv_hookup";
		public override IconFontType HeaderIconType => IconFontType.Material;
		public override string HeaderLabel => RapidServiceRequest.Resx.AppResources.Equipment;

		public override void OnShown(object sender, UICommand arg)
		{
			base.OnShown(sender, arg);

			SetHeaderFlags(UIHeaderFlags.BackPrevious, UIHeaderFlags.ActionProfile);

			// Other command types leave Equipment unchanged and skip the subscription.
			if (!(arg is ShowEquipmentDetailsCommand cmd))
				return;

			viewModel.Equipment = cmd.Equipment;
			
			//Subscribe to this event so we can recieve the blob download status updates
			RSRMessagingCenter.BlobDownloadStateChanged.AddObservableSubscriber(this, BlobDownloadStateChanged);
		}

		public override void OnHide()
		{
			base.OnHide();
			RSRMessagingCenter.BlobDownloadStateChanged.RemoveObservableSubscriber(this);
		}

		public override void BackCommandReceived(CommandRouteArg arg)
		{
			arg.Handled = NavigateBackwards(this);
		}

		async void PdfFile_Tapped(object sender, EventArgs e)
		{
			//If the user is already waiting on open the file, don't do anything.
			if (loadingPdf)
				return;

			loadingPdf = true;

			var pdfView = sender as EquipmentPdfFile;
			if (pdfView == null)
			{
				loadingPdf = false;
				return;
			}

			var b = App.Data.BlobTable.FindByKey(pdfView.ProviderKey);
			if (b == null)
			{
				loadingPdf = false;
				return;
			}

			// Downloaded means the local file is ready and can be opened right away; anything else
			// starts a download.
			if (b.DownloadState == (int)Models.BlobDownloadState.Downloaded)
			{
				await ExternalAppHelper.OpenFile(b.FullFilePath);
				loadingPdf = false;
				return;
			}

			if (pdfView.BindingContext is BlobViewModel blobVM) {
				blobVM.IsDownloading = true;
			}

			//Try to download the blob
			App.Data.GetBlob(b);
			loadingPdf = false;
		}

		void BlobDownloadStateChanged(object sender, BlobDownloadInfo arg)
		{
			// Runs on the main thread because it changes bound view-model state and shows dialogs.
			Device.BeginInvokeOnMainThread(async () =>
			{
				if (arg.ProcessError)
				{
					//If there was a blob processing error, make sure to reset the progress bar visibility for that item
					var b = viewModel.Blobs.FirstOrDefault(p => p.Blob.ProviderKey == arg?.Blob?.ProviderKey);
					if (b != null)
						b.IsDownloading = false;
					
					await RSRApp.Instance.DialogService.ShowErrorDialogAsync(RSRApp.Instance.Data,
												   RapidServiceRequest.Resx.AppResources.BlobError_Title,
												   RapidServiceRequest.Resx.AppResources.BlobError_Message);

					return;
				}

				// Progress updates are ignored, and states other than Downloaded also fall through
				// with no action.
				if (arg.DownloadState == Models.BlobDownloadState.Downloading)
					return;

				if (arg.DownloadState == Models.BlobDownloadState.Downloaded)
				{
					var b = viewModel.Blobs.FirstOrDefault(p => p.Blob.ProviderKey == arg?.Blob?.ProviderKey);
					if (b != null)
						b.IsDownloading = false;

					await ExternalAppHelper.OpenFile(arg.Blob.FullFilePath);
					return;
				}
			});
		}

		void NewRequestButton_Tapped(object sender, EventArgs e)
		{
			// Starts the wizard with only the equipment and no client, unlike the view-model
			// command.
			SendCommand(this, new ShowWorkRequestWizard(viewModel.Equipment));
		}
	}
}
