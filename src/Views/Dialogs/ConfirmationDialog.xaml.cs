/*
 * Builds a confirmation dialog from compiled XAML and binds its controls to the given view model.
 */
using RapidServiceRequest.ViewModels.Dialogs;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmationDialog : BaseDialog
    {
        public ConfirmationDialog(ConfirmationDialogViewModel viewModel) : base(viewModel)
        {
            InitializeComponent ();
            // Controls created by InitializeComponent inherit this context, so their XAML bindings
            // resolve against the view model.
            this.BindingContext = viewModel;
        }
    }
}
