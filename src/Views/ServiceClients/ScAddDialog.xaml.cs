/*
 * Shows the add view model's form in a dialog and moves keyboard focus to the activation code
 * entry once the opening animation ends, or when its prompt is tapped.
 */
using RapidServiceRequest.ViewModels.ServiceClients;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.ServiceClients
{
    public partial class ScAddDialog : Dialogs.BaseDialog
    {
        readonly ScAddViewModel viewModel;

        public ScAddDialog(ScAddViewModel addViewModel)
            : base(addViewModel)
        {
            InitializeComponent();
            // The same view model is passed to the base dialog and used as the binding source for
            // the XAML.
            BindingContext = viewModel = addViewModel;
        }

        public void EnterActivationCode_Tapped(object sender, System.EventArgs e)
        {
            txb_ActivationCode.Focus();
        }

        protected override void OnAppearingAnimationEnd()
        {
            // The base handling runs first, and only then does the entry take focus.
            base.OnAppearingAnimationEnd();
            txb_ActivationCode.Focus();
        }
    }
}
