using RapidServiceRequest.ViewModels.Dialogs;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class YesNoCancelDialog : BaseDialog
    {
        public YesNoCancelDialog(YesNoCancelDialogViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
            // The XAML binds Message and the Yes, No and Cancel commands against this view model.
            this.BindingContext = viewModel;
        }
    }
}
