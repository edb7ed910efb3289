/*
 * Shows a screen listing jobsites, backed by a view model built from the app's shared data and an
 * add command that opens the add-jobsite screen with a new, empty Jobsite. A tap on a list item
 * opens that jobsite's detail screen unless a swipe is in progress. When shown, the screen
 * subscribes to user-data sync notifications and loads jobsites; hiding it unsubscribes.
 * Pull-to-refresh only starts a remote refresh, and the sync callback later ends the refresh
 * indicator.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using RapidServiceRequest.Views.Controls;

using RapidServiceRequest.Views;

using RapidServiceRequest.Common;

using RapidServiceRequest.ViewModels.Jobsites;

namespace RapidServiceRequest.Views.Jobsites
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobsitesView : RSRScreenContentView, ILongPressEnabled
    {
        readonly JobsitesViewModel viewModel;
		/// <summary>
		/// True from swipe start until swipe completion, so that Jobsite_Tapped can ignore taps
		/// that arrive mid-swipe.
		/// </summary>
		private bool isItemSwiping;
		Command addNewCommand;

		public override string HeaderIcon => "landscape";

		public override string HeaderLabel => Resx.AppResources.Sites;

		public JobsitesView()
        {
            InitializeComponent();

			addNewCommand = new Command(() =>
			{
				SendCommand(this, new ShowAddEditJobsiteUICommand(UICommandType.ShowAddEditJobsite, new Models.Jobsite()));
			});

            BindingContext = viewModel = new JobsitesViewModel(RSRApp.Instance.Data, addNewCommand);

			ListView.ItemSwipeStarting += ListView_ItemSwipeStarting;
			ListView.ItemSwipeCompleted += ListView_ItemSwipeCompleted;
		}

		private void ListView_ItemSwipeCompleted(object sender, Telerik.XamarinForms.DataControls.ListView.ItemSwipeCompletedEventArgs e)
		{
			isItemSwiping = false;
		}

		private void ListView_ItemSwipeStarting(object sender, Telerik.XamarinForms.DataControls.ListView.ItemSwipeStartingEventArgs e)
		{
			isItemSwiping = true;
		}

        public override void BackCommandReceived(CommandRouteArg arg)
        {
            arg.Handled = NavigateBackwards(this);
        }

		public async override void OnShown(object sender, UICommand arg)
        {
			base.OnShown(sender, arg);
			SetHeaderFlags(UIHeaderFlags.BackNone, UIHeaderFlags.ActionProfile);

			// register to be notified of post-sync work
			RSRMessagingCenter.UserDataSyncing.AddObservableSubscriber(this, userDataSyncCallback);

			await viewModel.LoadJobsites();
        }

        public override void OnHide()
        {
            base.OnHide();

			// release from observing sync work
			RSRMessagingCenter.UserDataSyncing.RemoveObservableSubscriber(this);
		}


		Action<object, UserDataSyncingState> userDataSyncCallback
		{
			get
			{
				return (object sender, UserDataSyncingState state) =>
				{
					// Work is moved to the main thread because it touches the ListView and shows
					// dialogs; sync states other than these two are ignored.
					Device.BeginInvokeOnMainThread(async () =>
					{
						if (state == UserDataSyncingState.RefreshNetworkError)
						{
							ListView.EndRefresh(true);
							await App.DialogService.ShowToastDialog(Resx.AppResources.NoNetworkErrorMessage);
						}
						else if (state == UserDataSyncingState.Completed)
						{
							// Reloading before EndRefresh keeps the indicator visible until the
							// new data is in place.
							await viewModel.LoadJobsites();

							ListView.EndRefresh(true);
						}
					});
				};
			}
		}

		public bool IsLongPressEnabled => true;

		private void Jobsite_Tapped(object sender, Telerik.XamarinForms.DataControls.ListView.ItemTapEventArgs e)
		{
			if (isItemSwiping)
			{
				System.Console.WriteLine("Tap attempt");
				return;
			}

			// The cast assumes every item in the list is a Models.Jobsite.
			var item = (Models.Jobsite)e.Item;

			SendCommand(this, new ShowJobsiteDetailUICommand(UICommandType.ShowJobsiteDetail, item, false));
		}

		public void AddButton_Tapped(object sender, EventArgs args) {
			SendCommand(this, new ShowAddEditJobsiteUICommand(UICommandType.ShowAddEditJobsite, new Models.Jobsite()));
		}

		async void ListView_RefreshRequested(System.Object sender, Telerik.XamarinForms.DataControls.ListView.PullToRefreshRequestedEventArgs e)
		{
			// The refresh indicator is ended only by userDataSyncCallback, so it depends on the
			// subscription made in OnShown.
			await viewModel.RefreshRemote();
		}
	}
}
