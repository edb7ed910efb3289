namespace RapidServiceRequest.Views.WorkRequests
{
    using System;
    using Interfaces;
    using Newtonsoft.Json;
    using Telerik.XamarinForms.DataControls.ListView;
    using Xamarin.Forms.Xaml;
    using ViewModels.WorkRequests;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkRequestWizardDetailsTabView : RSRScreenContentView
    {
        public WorkRequestWizardDetailsTabView()
        {
            InitializeComponent();
            Title = "Details";
        }

        /// <summary>
        ///     Handle transfer of control to the view model, as well as user interface updates
        ///     that require the view and the associated view model.
        /// </summary>
        protected override void SetupView()
        {
            // Base setup runs first so the bound view model is in place before this view reads it.
            base.SetupView();

            // The cast throws InvalidCastException if BindingContext is not a
            // WorkRequestWizardDetailsTabVM, and a null BindingContext makes the attachment
            // assignment below throw.
            var detailVM = (WorkRequestWizardDetailsTabVM)BindingContext;

            detailsListView.IsAutoFillEnabled = false;

            // The file list reads its items straight from the view model's attachment collection.
            Files.ItemSource = detailVM.WorkRequestAttachmentFilesList;
        }

        void btnBack_Clicked(object sender, System.EventArgs e)
        {

        }
    }
}
