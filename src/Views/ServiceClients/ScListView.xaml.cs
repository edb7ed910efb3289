/*
 * Shows the service clients as a list, bound to a view model built from the app's shared data.
 * When the screen is shown, it sets the header, subscribes to user-data sync notifications and
 * loads the clients; when hidden, it unsubscribes. Pull-to-refresh asks for a remote refresh, and
 * the sync callback later stops the refresh indicator. Tapping a row sends a command to open that
 * client's details.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.Models;
using RapidServiceRequest.ViewModels.ServiceClients;
using RapidServiceRequest.Views.Controls;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.DataControls.ListView;

namespace RapidServiceRequest.Views.ServiceClients
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScListView : RSRScreenContentView
    {
        private readonly ScListViewModel viewModel;

        public override string HeaderIcon { get => "\uF2B5"; }
        public override IconFontType HeaderIconType { get => IconFontType.AwesomeSolid; }
        public override string HeaderLabel { get => Resx.AppResources.Clients; }

        public ScListView()
        {
            InitializeComponent();            
            // The view model is also kept in a field so the sync callback can reload clients
            // later.
            BindingContext = viewModel = new ScListViewModel(RSRApp.Instance.Data);
        }

        public override async void OnShown(object sender, UICommand arg)
        {
            base.OnShown(sender, arg);
            SetHeaderFlags(UIHeaderFlags.BackNone, UIHeaderFlags.ActionProfile);
            RSRMessagingCenter.UserDataSyncing.AddObservableSubscriber(this, userDataSyncCallback);
            await viewModel.LoadServiceClients();
        }

        public override void OnHide()
        {
            base.OnHide();
            // This undoes the subscription made in OnShown, so a hidden screen gets no sync
            // callbacks.
            RSRMessagingCenter.UserDataSyncing.RemoveObservableSubscriber(this);
        }


        public override void BackCommandReceived(CommandRouteArg arg) =>
            arg.Handled = NavigateBackwards(this);

        private void ServiceClient_Tapped(object sender, ItemTapEventArgs e)
        {
            // The cast requires every list item to be a ServiceClient.
            ShowServiceClientDetailsCommand c = new ShowServiceClientDetailsCommand((ServiceClient)e.Item);
            SendCommand(this, c);
        }

        Action<object, UserDataSyncingState> userDataSyncCallback => new Action<object, UserDataSyncingState>((sender, state) =>
        {
            // Sync states may arrive off the UI thread, and the ListView calls below must run on
            // the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (state == UserDataSyncingState.RefreshNetworkError)
                {
                    // The network error case still passes success true, so the refresh indicator
                    // stops.
                    ListView.EndRefresh(success: true);
                    await App.DialogService.ShowToastDialog(Resx.AppResources.NoNetworkErrorMessage);
                }
                else if (state == UserDataSyncingState.Completed)
                {
                    await viewModel.LoadServiceClients();
                    // The clients are reloaded first, so the list already holds fresh data when
                    // the indicator stops.
                    ListView.EndRefresh(success: true);
                }
            });
        });

        private async void ListView_RefreshRequested(object sender, PullToRefreshRequestedEventArgs e)
        {
            // The indicator is not ended here; the sync callback ends it on Completed or
            // RefreshNetworkError.
            await viewModel.RefreshRemote();
        }
    }
}
