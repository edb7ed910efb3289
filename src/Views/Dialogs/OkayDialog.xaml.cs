/*
 * Shows a dialog whose XAML bindings and base dialog both use the given view model.
 */
using RapidServiceRequest.ViewModels.Dialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RapidServiceRequest.Views.Controls;

namespace RapidServiceRequest.Views.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OkayDialog : BaseDialog
    {
        public OkayDialog(OkayDialogViewModel viewModel)
            : base(viewModel)
        {
            InitializeComponent();
            // Set after InitializeComponent so the XAML-created elements bind to this view model.
            BindingContext = viewModel;
        }
    }
}
