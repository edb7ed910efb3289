/*
 * Hosts the password-change screen: it binds a view model built on the shared app data,
 * initialises it each time the screen is shown, and routes back and header-action commands to it.
 */
using System;

using RapidServiceRequest.Common;
using RapidServiceRequest.Resx;
using RapidServiceRequest.Services;
using RapidServiceRequest.ViewModels.Profile;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.Profile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChangePasswordView : RSRScreenContentView
	{
		readonly ChangePasswordViewModel viewModel;

		public override string HeaderIcon => "vpn_key";
		public override string HeaderLabel => AppResources.Password_Change;

		public ChangePasswordView()
		{
			InitializeComponent();

			// The same instance serves as binding context and field, so commands act on the bound
			// state.
			BindingContext = viewModel = new ChangePasswordViewModel(this, RSRApp.Instance.Data);
		}

		public override void OnShown(object sender, UICommand arg)
		{
			base.OnShown(sender, arg);

			viewModel.Init();
		}

		public override void BackCommandReceived(CommandRouteArg arg)
		{
			ProcessFullScreenBackCommandInternal(viewModel, arg);
		}

		public override async void HeaderActionTapCommandReceived(HeaderActionTapCommandArg arg)
		{
			// Marked handled before the await, while the handler still runs synchronously.
			arg.Handled = true;

			// The screen closes only on a successful update; otherwise it stays open.
			if (await viewModel.TryUpdatePassword())
				HideViewOnFullScreen(this, this, null);
		}
	}
}
