/*
 * Shows a jobsite's details in a tab, binding to a view model built from the app's shared data and
 * handing it the jobsite each time the tab is shown.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.ViewModels.Jobsites;
using RapidServiceRequest.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.Jobsites
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobsiteInfoTabView : RSRScreenContentView
    {
        private readonly JobsiteInfoTabViewModel viewModel;

        public JobsiteInfoTabView()
        {
            InitializeComponent();
            // The field and the BindingContext hold the same instance, so later changes through
            // the field reach the bindings.
            BindingContext = viewModel = new JobsiteInfoTabViewModel(RSRApp.Instance.Data);
        }

        public override void OnShown(object sender, UICommand arg)
        {
            base.OnShown(sender, arg);
            // A command that is not a ShowTabCommand, or data that is not a Jobsite, leaves the
            // view model's Jobsite null.
            viewModel.Jobsite = (arg as ShowTabCommand)?.Data as Jobsite;
        }
    }
}
