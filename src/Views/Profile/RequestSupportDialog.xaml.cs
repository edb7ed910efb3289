/*
 * Support-request dialog on the shared dialog base; the view model goes to the base constructor,
 * which runs before the XAML layout is loaded.
 */
using RapidServiceRequest.ViewModels.Profile;
using RapidServiceRequest.Views.Dialogs;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestSupportDialog : BaseDialog
    {
        public RequestSupportDialog(RequestSupportViewModel viewModel)
            : base(viewModel)
        {
            InitializeComponent();
        }
    }
}
