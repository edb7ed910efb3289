/*
 * Shows the details of one service client. The view model is created once in the constructor, and
 * the client to show arrives later through the command passed to OnShown. Back navigation and the
 * button action are sent on as commands rather than handled in this view.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RapidServiceRequest.Common;
using RapidServiceRequest.Resx;
using RapidServiceRequest.ViewModels.ServiceClients;


namespace RapidServiceRequest.Views.ServiceClients
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class ScDetailView : RSRScreenContentView
	{
		readonly ScDetailViewModel			viewModel;

        public override string HeaderIcon { get { return "\uf2b5"; } }
        public override Controls.IconFontType HeaderIconType { get { return Controls.IconFontType.AwesomeSolid; } }
        public override string HeaderLabel { get { return AppResources.Clients; } }

        public ScDetailView()
		{
			InitializeComponent();

			// The same instance is kept in the field so that OnShown can later set the client on
			// the bound model.
			BindingContext = viewModel = new ScDetailViewModel(RSRApp.Instance.Data);
		}


        public override void OnShown(object sender, UICommand arg)
        {
            base.OnShown(sender, arg);
            SetHeaderFlags(UIHeaderFlags.BackPrevious, UIHeaderFlags.ActionProfile);

            ShowServiceClientDetailsCommand             cmd = arg as ShowServiceClientDetailsCommand;
            // When another kind of command shows the screen, the client set earlier stays
            // displayed.
            if (null == cmd)
                return;

            viewModel.ServiceClient = cmd.ServiceClient;
        }


        public override void BackCommandReceived (CommandRouteArg arg)
        {
            // The back command is marked handled only when NavigateBackwards reports success.
            arg.Handled = NavigateBackwards(this);
        }


        void RequestEquipmentSize(object sender, EventArgs e)
        {
            // Passes the client last assigned in OnShown.
            SendCommand(this, new ShowWorkRequestWizard(viewModel.ServiceClient));
        }
    }
}
