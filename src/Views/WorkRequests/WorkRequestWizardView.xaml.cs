/*
 * Drives a two-tab screen for creating or editing a work request, with a details tab for entering
 * fields and a summary tab shown after saving. OnShown routes each arrival. A
 * ShowWorkRequestWizard command from one of six listed screens loads an empty or existing record.
 * Auto-suggest results either change the service client or fill the list field that
 * NavigateToAutoSuggest stored in activeListSelectionField. Header save moves to the summary tab,
 * and header send moves to the pending job list. Records whose local status is Resend or
 * SendSuccess open on the summary tab, with the details tab hidden and the client change button
 * invisible.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RapidServiceRequest.Common;
using RapidServiceRequest.Dto;
using RapidServiceRequest.Models;
using RapidServiceRequest.Resx;
using RapidServiceRequest.ViewModels.WorkRequests;
using RapidServiceRequest.Views.AutoSuggest;
using RapidServiceRequest.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.WorkRequests
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkRequestWizardView : RSRTabbedScreenContentView, IWorkRequestFieldNavigate
    {
        public override string HeaderIcon => "playlist_add_check";
        public override string HeaderLabel => AppResources.NewServiceRequest;

        public override IconFontType HeaderIconType => IconFontType.Material;
        protected override Layout<View> TabContainer => TabContainerLayout;

        /// <summary>
        /// Remembers the field whose picker was last opened, so a later AutoSuggestResultCommand
        /// can be matched by its Tag and written back; it is set in NavigateToAutoSuggest and not
        /// cleared in this class.
        /// </summary>
        private WorkRequestFieldListSelection activeListSelectionField;

        private readonly WorkRequestWizardViewModel viewModel;
        /// <summary>
        /// Item ids given to the tabs in CreateTabs and used again by DisplayTab,
        /// ToggleTabItemVisiblity and the ActiveTab.ItemId check in BackCommandReceived.
        /// </summary>
        private const int TabDetails = 1;
        private const int TabSummary = 2;

        public WorkRequestWizardView()
        {
            InitializeComponent();
            // This view is passed as both the first and the third argument, with App.Data between
            // them; the view model is kept in a field for the handlers below.
            BindingContext = viewModel = new WorkRequestWizardViewModel(
                this, App.Data, this);
        }

        public override async void OnShown(object sender, UICommand arg)
        {
            base.OnShown(sender, arg);
            // A null command from the auto-suggest view means the picker closed without a choice;
            // if that picker was the forced client choice for equipment, the lock is cleared and
            // the wizard is hidden rather than left open.
            if (sender is AutoSuggestView && arg == null &&
                viewModel.LockedForServiceClientSelection)
            {
                viewModel.LockedForServiceClientSelection = false;
                HideViewOnFullScreen(this, this, null);
                return;
            }

            // A ShowWorkRequestWizard command is acted on only from these six screen types; from
            // any other sender, or a null sender, it falls through to the switch, which ignores
            // it.
            var isShownFromValidScreen =
                sender?.GetType() == typeof(JobListView)
                || sender?.GetType() == typeof(Jobsites.JobsiteDetailView)
                || sender?.GetType() == typeof(Jobsites.JobsiteRequestsTabView)
                || sender?.GetType() == typeof(Equipment.EquipmentView)
                || sender?.GetType() == typeof(Equipment.EquipmentDetailView)
                || sender?.GetType() == typeof(ServiceClients.ScDetailView);

            // Runs on every show, so the details tab hidden for a sent record on an earlier visit
            // becomes visible again.
            ToggleTabItemVisiblity(TabDetails, true);

            if (arg is ShowWorkRequestWizard command && isShownFromValidScreen)
            {
                // A null EditRecord means a new request, prefilled with whatever client, jobsite
                // and equipment the command carries.
                if (command.EditRecord == null)
                    await viewModel.LoadAndDisplayForEmpty(this,
                        command.ServiceClient,
                        command.Jobsite,
                        command.Equipment);
                else
                {
                    await viewModel.LoadAndDisplayForEdit(this, command.EditRecord);
                    // Resend and SendSuccess are the sent statuses; such records open read only on
                    // the summary tab, with the client change button hidden.
                    if (command.EditRecord.LocalStatus == WorkRequestSyncStatus.Resend ||
                        command.EditRecord.LocalStatus == WorkRequestSyncStatus.SendSuccess)
                    {
                        //Not allow to edit sent records
                        ToggleTabItemVisiblity(TabDetails, false);
                        DisplayTab(
                            TabSummary,
                            new ShowTabCommand(viewModel));
                        ChangeServiceClientButtonContainer.IsVisible = false;
                        return;
                    }
                }

                // New records and editable existing records both start on the details tab with the
                // client button visible.
                DisplayTab(
                    TabDetails,
                    new ShowTabCommand(viewModel));

                ChangeServiceClientButtonContainer.IsVisible = true;

                // Equipment given without a client means the client has to come from the equipment
                // links; see NavigateToServiceClientByEquipmentSelection.
                if (viewModel.Equipment != null && command.ServiceClient == null)
                    await NavigateToServiceClientByEquipmentSelection();
            }
            else switch (arg)
            {
                case AutoSuggestResultCommand result:
                {
                    // The Tag tells which picker produced the result; the client button container
                    // is the Tag sent by ServiceClientEdit_Tapped and by
                    // NavigateToServiceClientByEquipmentSelection.
                    if (result.Tag == ChangeServiceClientButtonContainer)
                    {
                        // Any other selected type, including null, leaves the client unchanged.
                        if (!(result.SelectedItem is ServiceClient
                            selectedServiceClient))
                            return;

                        // The dialog appears only when the view model reports that the change
                        // needs it; declining stops the change.
                        if (viewModel.NeedsServiceClientChangeConfirmation(selectedServiceClient))
                            if (!await App.DialogService.ShowConfirmationDialogAsync(App.Data,
                                    AppResources.Warning,
                                    AppResources.RequestServiceClientChangeWarning,
                                    null, null))
                                return;

                        // The forced choice for equipment has no form loaded yet, so even the
                        // client already set (the primary) loads its fields.
                        await viewModel.ChangeServiceClient(
                            selectedServiceClient, viewModel.LockedForServiceClientSelection);
                        // After a client change the wizard shows the details tab, whichever tab
                        // was showing before.
                        DisplayTab(
                            TabDetails,
                            new ShowTabCommand(viewModel));

                        ChangeServiceClientButtonContainer.IsVisible = true;
                        break;
                    }

                    // The null check stops a null Tag from matching before any field picker has
                    // been opened.
                    if (result.Tag == activeListSelectionField &&
                        activeListSelectionField != null)
                    {
                        if (result.SelectedItem is UiSettingUniversalDataDto selectionItem)
                        {
                            //Normal selection, set directly
                            activeListSelectionField.ValueObject =
                                selectionItem;
                            return;
                        }

                        // Example: typing "Roof" builds an item with Key and Value "Roof" and
                        // IsFromManualInput true. It is appended to SelectionValues unless an
                        // entry with Key "Roof" already exists, so later pickers list it once. The
                        // field still receives the new object, not the existing entry.
                        if (result.SelectedItem is string manualItem)
                        {
                            //Manual input
                            var manualInput = new UiSettingUniversalDataDto
                                {Key = manualItem, Value = manualItem, IsFromManualInput = true};
                            // SelectionValues can be null for a field with no predefined values,
                            // so a list is created before the add.
                            activeListSelectionField.UiSetting.SelectionValues =
                                activeListSelectionField.UiSetting.SelectionValues ?? new List<UiSettingUniversalDataDto>();
                            if (activeListSelectionField.UiSetting.SelectionValues.All(
                                    p => p.Key != manualInput.Key))
                                activeListSelectionField.UiSetting.SelectionValues.Add(
                                    manualInput);
                            activeListSelectionField.ValueObject = manualInput;
                            return;
                        }

                        // A null selection clears the field's value.
                        if (result.SelectedItem == null)
                            //Empty input
                            activeListSelectionField.ValueObject = null;
                    }

                    // Any other selected type leaves the field unchanged.
                    break;
                }
            }
        }

        protected override List<UITabControlHolder> CreateTabs()
        {
            // List order sets tab order; each tab pairs a UITab header with the view shown for it.
            var tab1 = new UITabControlHolder(
                new UITab(
                    TabDetails,
                    "\uf5ae", IconFontType.AwesomeSolid,
                    AppResources.Details),
                new WorkRequestWizardDetailsTabView());

            var tab2 = new UITabControlHolder(
                new UITab(
                    TabSummary,
                    "\uf05a", IconFontType.AwesomeSolid,
                    AppResources.Summary),
                new WorkRequestWizardSummaryTabView());
            return new List<UITabControlHolder> {tab1, tab2};
        }

        /// <summary>
        /// Back is always marked handled. On the summary tab of an unsent record it returns to the
        /// details tab. From the details tab, or from a sent record's summary, the base full-screen
        /// back processing runs instead.
        /// </summary>
        public override void BackCommandReceived(CommandRouteArg arg)
        {
            arg.Handled = true;
            if (ActiveTab.ItemId == TabSummary)
                if (viewModel.EditRecord.LocalStatus != WorkRequestSyncStatus.Resend &&
                    viewModel.EditRecord.LocalStatus != WorkRequestSyncStatus.SendSuccess)
                {
                    ChangeServiceClientButtonContainer.IsVisible = true;
                    DisplayTab(
                        TabDetails,
                        new ShowTabCommand(viewModel));
                    return;
                }

            ProcessFullScreenBackCommandInternal(viewModel, arg);
        }

        public override void UpdateSafeAreaPaddingForIos(Thickness safeAreaInsets)
        {
            base.UpdateSafeAreaPaddingForIos(safeAreaInsets);
            // Top padding keeps its current value; only the left, right and bottom insets are
            // applied.
            MainContainer.Padding = new Thickness(safeAreaInsets.Left,
                MainContainer.Padding.Top,
                safeAreaInsets.Right, safeAreaInsets.Bottom);
        }

        private void ServiceClientEdit_Tapped(object sender, System.EventArgs e)
        {
            // Offers every locally stored client, not only those linked to the current equipment.
            var allServiceClients = App.Data.ServiceClientTable.GetAllLocal();
            var allAutoCompleteItems = allServiceClients.Select(p => p.ToAutoCompleteItem()).ToList();

            // The preselected client is looked up by ID in the freshly loaded list, so the picker
            // gets an instance from the same list it shows.
            var preSelect = viewModel.ServiceClient == null ? null : allServiceClients.FirstOrDefault(p => p.ID == viewModel.ServiceClient.ID);
            SendCommand(
                this,
                new ShowAutoSuggestUICommand(
                    ChangeServiceClientButtonContainer,
                    AppResources.Clients,
                    "business", IconFontType.Material,
                    preSelect, "\uf002", IconFontType.AwesomeSolid,
                    Color.DarkSlateGray,
                    allAutoCompleteItems,
                    false, false));
        }

        /// <summary>
        /// Opens the picker for one list field. An empty SelectionValues returns without opening
        /// anything. A null SelectionValues gives null values, and null &lt;= 0 is false, so the
        /// picker still opens.
        /// </summary>
        public void NavigateToAutoSuggest(WorkRequestFieldListSelection field,
            bool allowManualInput, bool allowEmptySelection)
        {
            // Set before the empty check, so it is updated even when no picker opens.
            activeListSelectionField = field;
            var values = field.UiSetting.SelectionValues
                ?.Select(p => p.ToAutoCompleteItem()).ToList();
            if (values?.Count <= 0) return;

            // The field itself is the Tag, which OnShown compares with activeListSelectionField
            // when the result returns.
            SendCommand(
                this,
                new ShowAutoSuggestUICommand(
                    field,
                    field.UiSetting.Label,
                    field.Icon, field.IconType,
                    field.ValueObject,
                    field.Icon, field.IconType,
                    Color.DarkSlateGray,
                    values, allowEmptySelection, allowManualInput));
        }

        public override async void HeaderActionTapCommandReceived(
            HeaderActionTapCommandArg arg)
        {
            arg.Handled = true;
            // Save is tested first, so a tap carrying both flags only saves.
            if (arg.TappedButtonMode.HasFlag(UIHeaderFlags.ActionSave))
            {
                if (await viewModel.SaveWorkRequest())
                {
                    // A successful save hides the client button and shows the summary tab, where
                    // back returns to details while the record is unsent.
                    ChangeServiceClientButtonContainer.IsVisible = false;
                    DisplayTab(
                        TabSummary,
                        new ShowTabCommand(
                            viewModel));
                }
            }
            else if (arg.TappedButtonMode.HasFlag(UIHeaderFlags.ActionSend))
            {
                if (await viewModel.SendWorkRequest())
                {
                    // After a successful send, the request's client is set as primary in the local
                    // client table and the pending tab of the job list is shown.
                    App.Data.ServiceClientTable.SetPrimary(viewModel.ServiceClient);
                    SendCommand(this, new ShowJobListCommand(
                        ShowJobListCommand.JobsTab.Pending,
                        true));
                }
            }
        }

        /// <summary>
        /// Resolves the client for equipment opened without one. Exactly one linked client is
        /// applied directly, with the same true argument that OnShown passes during the forced
        /// choice. With none or several linked clients, the picker opens listing only those clients
        /// and with nothing preselected.
        /// </summary>
        private async Task<bool> NavigateToServiceClientByEquipmentSelection()
        {
            if (viewModel.Equipment == null) return false;

            var suggestedServiceClients = App.Data.ServiceClientEquipmentTable.GetForEquipmentSize(viewModel.Equipment.ID);

            if (suggestedServiceClients.Count == 1)
            {
                await viewModel.ChangeServiceClient(suggestedServiceClients[0],
                    true);
                return true;
            }

            // The lock tells OnShown that a dismissal without a choice must close the wizard, and
            // that the chosen client must load its fields even if it is already set.
            viewModel.LockedForServiceClientSelection = true;
            // The busy state is cleared before the picker opens, since control now waits on the
            // user.
            viewModel.IsBusy = false;

            var allAutoCompleteItems = suggestedServiceClients.Select(p => p.ToAutoCompleteItem()).ToList();

            SendCommand(
                this,
                new ShowAutoSuggestUICommand(
                    ChangeServiceClientButtonContainer,
                    AppResources.Clients,
                    "business", IconFontType.Material,
                    null, "\uf002", IconFontType.AwesomeSolid,
                    Color.DarkSlateGray,
                    allAutoCompleteItems,
                    false, false));
            return true;
        }
    }
}
