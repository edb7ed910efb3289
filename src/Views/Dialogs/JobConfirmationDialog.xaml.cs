/*
 * Builds a compiled-XAML dialog whose controls bind to the job confirmation view model passed in.
 */
using RapidServiceRequest.ViewModels.Dialogs;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobConfirmationDialog : BaseDialog
    {
        public JobConfirmationDialog(JobConfirmationDialogViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();

            // The same view model handed to the base constructor also serves as the XAML binding
            // source.
            BindingContext = viewModel;
        }
    }
}
