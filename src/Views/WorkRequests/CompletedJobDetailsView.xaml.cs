/*
 * Screen that shows a completed job: it binds to its own JobViewModel, and when opened with a
 * ShowCompletedJobDetailsCommand it puts that command's job into the view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RapidServiceRequest.Common;
using RapidServiceRequest.Services;
using RapidServiceRequest.Views.Controls;
using RapidServiceRequest.ViewModels.WorkRequests;

namespace RapidServiceRequest.Views.WorkRequests
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompletedJobDetailsView : RSRScreenContentView
	{
        readonly JobViewModel viewModel;

        public CompletedJobDetailsView ()
		{
			InitializeComponent ();

			// The field and BindingContext share one instance, so setting Job later reaches the
			// bound controls.
			BindingContext = viewModel = new JobViewModel();
		}

        public override string HeaderIcon
        {
            get { return "playlist_add_check"; }
        }

        public override string HeaderLabel
        {
            get { return Resx.AppResources.Requests; }
        }

        public override void OnShown(object sender, UICommand arg)
        {
            base.OnShown(sender, arg);

            SetHeaderFlags(UIHeaderFlags.BackPrevious,UIHeaderFlags.ActionProfile);

            // Any other command type leaves the previously shown job in place.
            if(arg is ShowCompletedJobDetailsCommand command)
            {
                viewModel.Job = command.Job;
            }
        }

        public override void BackCommandReceived(CommandRouteArg arg)
        {
            // The command counts as handled only if backward navigation reports success.
            arg.Handled = this.NavigateBackwards(this);
        }
    }
}
