/*
 * When shown, binds to the wizard view model carried by the show-tab command and sets the header
 * to close and save, enabling save only when the form is valid.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.ViewModels.WorkRequests;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.WorkRequests
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkRequestWizardDetailsTabView : RSRScreenContentView
    {
        WorkRequestWizardViewModel viewModel { get; set; }

        public WorkRequestWizardDetailsTabView()
        {
            InitializeComponent();
        }


        public override void OnShown(object sender, UICommand arg)
        {
            base.OnShown(sender, arg);
            // Either failed cast yields null, so a wrong command type or payload leaves the
            // binding context null.
            BindingContext = viewModel = (arg as ShowTabCommand)?.Data as WorkRequestWizardViewModel;
            // These header flags are set before the null check, so close and save appear even
            // without a view model.
            ReplaceHeaderFlag(UIHeaderFlags.Backs, UIHeaderFlags.BackClose);
            ReplaceHeaderFlag(UIHeaderFlags.Actions, UIHeaderFlags.ActionSave);
            if (viewModel == null)
            {
                return;
            }
            // Validity is read only here, when the tab is shown.
            if(viewModel.IsFormValid)
            {
                ReplaceHeaderFlag(UIHeaderFlags.ActionStates, UIHeaderFlags.ActionEnabled);
            }
            else
            {
                ReplaceHeaderFlag(UIHeaderFlags.ActionStates, UIHeaderFlags.ActionDisabled);
            }
        }
    }
}
