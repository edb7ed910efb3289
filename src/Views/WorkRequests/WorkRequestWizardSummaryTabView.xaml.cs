/*
 * Shows the summary tab of the work request wizard and sets its header buttons by whether the
 * request was already sent. On showing, it takes the wizard view model from the command's data,
 * refreshes visible fields, then picks header flags from the record's sync status.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.ViewModels.WorkRequests;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.WorkRequests
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkRequestWizardSummaryTabView : RSRScreenContentView
    {
        private WorkRequestWizardViewModel viewModel;
        public WorkRequestWizardSummaryTabView()
        {
            InitializeComponent();
        }

        public override void OnShown(object sender, RapidServiceRequest.Common.UICommand arg)
        {
            base.OnShown(sender, arg);
            // If arg is not a ShowTabCommand or its Data is not this view model, viewModel becomes
            // null and the next line throws.
            this.viewModel = (arg as ShowTabCommand)?.Data as WorkRequestWizardViewModel;
            this.viewModel.UpdateVisibleFields();

            // depending on the status of the work request, 
            // the user either is submitting a new work request
            // or is viewing a submitted work request
            if(this.viewModel.EditRecord.LocalStatus == Models.WorkRequestSyncStatus.Resend || this.viewModel.EditRecord.LocalStatus == Models.WorkRequestSyncStatus.SendSuccess)
            {
                // A resent or successfully sent request gets no send action, and back closes
                // instead of stepping back.
                this.ReplaceHeaderFlag(UIHeaderFlags.Actions, UIHeaderFlags.ActionNone);
                this.ReplaceHeaderFlag(UIHeaderFlags.Backs, UIHeaderFlags.BackClose);
                return;
            }
            else
            {
                this.ReplaceHeaderFlag(UIHeaderFlags.Actions, UIHeaderFlags.ActionSend);
                this.ReplaceHeaderFlag(UIHeaderFlags.Backs, UIHeaderFlags.BackPrevious);
            }
        }

    }
}
