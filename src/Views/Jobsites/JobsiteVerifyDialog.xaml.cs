/*
 * Code-behind for a jobsite verification dialog that passes its view model to the base
 * constructor, loads the compiled XAML, keeps the view model and sets the title from resources.
 */
using RapidServiceRequest.ViewModels.Jobsites;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.Jobsites
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobsiteVerifyDialog
    {
        private readonly VerifyJobsiteViewModel viewModel;

        public JobsiteVerifyDialog(VerifyJobsiteViewModel verifyViewModel) : base(verifyViewModel)
        {
            InitializeComponent();

            this.viewModel = verifyViewModel;
            Title = Resx.AppResources.JobsiteVerify_Title;
        }
    }
}
