/*
 * Drives a work request form. It resolves the service client, jobsite and equipment, fetches field
 * settings from appData, and builds WorkRequestField objects bound to a WorkRequestSync record,
 * which it saves locally or sends remotely. The three entry points, LoadAndDisplayForEmpty,
 * LoadAndDisplayForEdit and ChangeServiceClient, set up that context and then call
 * GetAndShowFields. GetAndShowFields loads settings on a background task and builds the fields
 * back on the main thread. Later value changes flow through Field_PropertyChanged into EditRecord,
 * refresh every field's flags and lazily load selection values. One shared loadingDialog is hidden
 * before each new one is shown, and IsBusy keeps save and send from overlapping.
 */
using MagicGradients;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using RapidServiceRequest.Common;
using RapidServiceRequest.Dto;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Models;
using RapidServiceRequest.Resx;
using RapidServiceRequest.Services;
using RapidServiceRequest.Views;
using RapidServiceRequest.Views.Controls;
using RapidServiceRequest.Views.WorkRequests;

namespace RapidServiceRequest.ViewModels.WorkRequests
{
    public class WorkRequestWizardViewModel : BaseEditViewModel
    {
        /// <summary>
        /// The dialog currently on screen, or null before the first load; it is replaced by every
        /// load, save and send, and hidden again on their success and error paths.
        /// </summary>
        private LoadingDialogView loadingDialog;
        /// <summary>
        /// Hosting view; when loading fails or no service client exists, it is passed to its own
        /// HideViewOnFullScreen to close the wizard.
        /// </summary>
        private readonly RSRScreenContentView holderView;
        private Jobsite jobsite;
        private EquipmentSize equipment;
        private ServiceClient serviceClient;
        /// <summary>
        /// Complete list of built fields, hidden ones included, replaced on each GetAndShowFields
        /// run; change handlers are attached to these items, and Fields and VisibleFields are
        /// bindable copies of it.
        /// </summary>
        private List<WorkRequestField> fields;
        private bool isFormValid;
        /// <summary>
        /// Passed into every WorkRequestField created, so fields built after a reload use the
        /// navigator from the latest load call.
        /// </summary>
        private IWorkRequestFieldNavigate fieldNavigate;
        public ICommand GoToSummary { get; }
        public bool CanGoToSummary { get => IsCurrentStepValid; }
        public WorkRequestSync EditRecord { get; set; }
        public List<ServiceClient> ServiceClients { get; }
        /// <summary>
        /// ChangeServiceClient clears this after switching clients.
        /// </summary>
        public bool LockedForServiceClientSelection;
        public ServiceClient ServiceClient
        {
            get => serviceClient;
            set => SetProperty(ref serviceClient, value);
        }
        public Jobsite Jobsite
        {
            get => jobsite;
            set => SetProperty(ref jobsite, value);
        }
        public EquipmentSize Equipment
        {
            get => equipment;
            set => SetProperty(ref equipment, value);
        }
        public bool IsFormValid
        {
            get => isFormValid;
            set
            {
                if (isFormValid != value)
                {
                    isFormValid = value;
                    OnPropertyChanged(nameof(IsFormValid));
                }
                // The header save action follows form validity, also when the value is unchanged,
                // as a reload disables it first.
                UpdateHeaderActionButtonState(isFormValid);
            }
        }
        public bool IsCurrentStepValid { get => false; }

        /// <summary>
        /// Fields mirrors the built list in setting order, while VisibleFields holds only visible
        /// fields sorted by UiSetting.SortOrder and is rebuilt whenever a field's visibility
        /// changes.
        /// </summary>
        public RangeEnabledObservableCollection<WorkRequestField> Fields { get; } = new RangeEnabledObservableCollection<WorkRequestField>();
        public RangeEnabledObservableCollection<WorkRequestField> VisibleFields { get; } = new RangeEnabledObservableCollection<WorkRequestField>();

        // Constructors
        public WorkRequestWizardViewModel(IHeaderAction headerActionProvider, Data.AppData appData, RSRScreenContentView holderView)
            : base(headerActionProvider, appData)
        {
            this.holderView = holderView;
        }

        // Methods
        public async Task LoadAndDisplayForEmpty(IWorkRequestFieldNavigate fieldNavigate, ServiceClient serviceClient, Jobsite jobsite, EquipmentSize equipment)
        {
            IsBusy = true;
            loadingDialog?.Hide();
            loadingDialog = await RSRApp.Instance.DialogService.ShowLoadingDialog(AppResources.InitializingWorkRequestForm);
            this.fieldNavigate = fieldNavigate;
            // Save is shown but disabled; it is enabled only once IsFormValid is set after the
            // fields load.
            SetHeaderFlags(UIHeaderFlags.BackClose, UIHeaderFlags.ActionSave, UIHeaderFlags.ActionDisabled);
            bool hasChanges = false;

            // Set serviceClient and new EditRecord
            if (serviceClient != null)
            {
                ServiceClient = serviceClient;
                hasChanges = true;
            }
            if (ServiceClient == null)
            {
                ServiceClient = appData.ServiceClientTable.GetPrimary();
            }
            if (ServiceClient == null)
            {
                IsBusy = false;
                await RSRApp.Instance.DialogService.ShowErrorDialogAsync(appData, AppResources.Error, AppResources.NoServiceClientsAvailableMessage);
                holderView.HideViewOnFullScreen(this.holderView, this.holderView);
                return;
            }

            // The new record is a Draft keyed to both the client's ID and its contractor ID;
            // jobsite and equipment IDs are set below only when those objects are given.
            EditRecord = new WorkRequestSync() { LocalServiceClientID = ServiceClient.ServiceClientID, LocalServiceClientContractorID = ServiceClient.ContractorID, LocalStatus = WorkRequestSyncStatus.Draft };
            if (jobsite != null)
            {
                Jobsite = jobsite;
                EditRecord.LocalJobsiteID = Jobsite.JobsiteID;
            }
            else
            {
                Jobsite = null;
            }

            if (equipment != null)
            {
                Equipment = equipment;
                EditRecord.LocalEquipmentSizeID = Equipment.ID;
            }
            else
            {
                Equipment = null;
            }
            // Reset after assigning context so that these setters are not counted as user edits;
            // NeedsServiceClientChangeConfirmation reads this flag.
            HasChanges = false;

            // Load targeted fields
            if (Equipment != null && !hasChanges)
            {
                loadingDialog?.Hide();
                return;
            }
            GetAndShowFields(false);
        }
        /// <summary>
        /// Reopens a stored record. The client is looked up by the record's client and contractor
        /// IDs, and jobsite and equipment come from local tables by stored ID. Fields are then
        /// built with isEdit true.
        /// </summary>
        public async Task LoadAndDisplayForEdit(IWorkRequestFieldNavigate fieldNavigate, WorkRequestSync editRecord)
        {
            IsBusy = true;
            loadingDialog?.Hide();
            loadingDialog = await RSRApp.Instance.DialogService.ShowLoadingDialog(AppResources.InitializingWorkRequestForm);
            this.fieldNavigate = fieldNavigate;
            SetHeaderFlags(UIHeaderFlags.BackClose, UIHeaderFlags.ActionSave, UIHeaderFlags.ActionDisabled);
            ServiceClient = appData.ServiceClientTable.FindByClientAndContractorIDs(editRecord.LocalServiceClientID, editRecord.LocalServiceClientContractorID);
            if (ServiceClient == null)
            {
                IsBusy = false;
                await RSRApp.Instance.DialogService.ShowErrorDialogAsync(appData, AppResources.Error, AppResources.NoServiceClientsAvailableMessage);
                holderView.HideViewOnFullScreen(this.holderView, this.holderView);
                return;
            }
            EditRecord = editRecord;
            if (EditRecord.LocalJobsiteID.HasValue)
            {
                Jobsite = appData.JobsiteTable.FindLocal((int)EditRecord.LocalJobsiteID);
            }
            else
            {
                Jobsite = null;
            }

            if (EditRecord.LocalEquipmentSizeID.HasValue)
            {
                Equipment = appData.EquipmentSizeTable.FindLocal((int)EditRecord.LocalEquipmentSizeID);
            }
            else
            {
                Equipment = null;
            }
            HasChanges = false;
            GetAndShowFields(true);
        }
        /// <summary>
        /// Returns at once when the new client matches the current one on both ServiceClientID and
        /// ContractorID, unless forceReload is set. Otherwise it re-applies defaults for the new
        /// client, retargets EditRecord and rebuilds the fields.
        /// </summary>
        public async Task ChangeServiceClient(ServiceClient serviceClient, bool forceReload = false)
        {
            if (!forceReload && ServiceClient != null && serviceClient != null &&
                ServiceClient.ServiceClientID == serviceClient.ServiceClientID && ServiceClient.ContractorID == serviceClient.ContractorID)
            {
                return;
            }
            IsBusy = true;
            loadingDialog?.Hide();
            loadingDialog = await RSRApp.Instance.DialogService.ShowLoadingDialog(AppResources.InitializingWorkRequestForm);
            SetHeaderFlags(UIHeaderFlags.BackClose, UIHeaderFlags.ActionSave, UIHeaderFlags.ActionDisabled);
            ServiceClient = serviceClient;
            if (ServiceClient == null)
            {
                IsBusy = false;
                await RSRApp.Instance.DialogService.ShowErrorDialogAsync(appData, AppResources.Error, AppResources.NoServiceClientsAvailableMessage);
                holderView.HideViewOnFullScreen(this.holderView, this.holderView);
                return;
            }
            // Skipped when no fields were built yet. Each default is re-parsed against the new
            // client, the logged user, the jobsite, the equipment and the other fields. Fields the
            // user edited keep their value, and a null parsed default leaves the old value in
            // place.
            fields?.ForEach(p =>
            {
                p.UiSetting.ParseDefaultValue(ServiceClient, appData.LoggedUser, jobsite, Equipment, fields);
                if (!p.HasUserInvokedChange && p.UiSetting.DefaultValueParsed != null)
                {
                    p.Value = p.UiSetting.DefaultValueParsed;
                }
            });
            // Both IDs are updated, because a client is identified by the pair, as the
            // early-return check above also shows.
            EditRecord.LocalServiceClientID = ServiceClient.ServiceClientID;
            EditRecord.LocalServiceClientContractorID = ServiceClient.ContractorID;
            LockedForServiceClientSelection = false;
            GetAndShowFields(false);
        }

        /// <summary>
        /// Handlers are detached from the old fields first, so edits to discarded fields no longer
        /// reach EditRecord. Both bound collections are cleared so the view empties while loading.
        /// Settings are fetched on a thread-pool task, and everything that touches fields, dialogs
        /// or collections is done back on the main thread.
        /// </summary>
        private void GetAndShowFields(bool isEdit)
        {
            if (fields?.Count > 0)
            {
                fields.ForEach(p => p.PropertyChanged -= Field_PropertyChanged);
            }
            Fields.Clear();
            VisibleFields.Clear();
            // This task is not awaited, so callers return immediately; completion shows only as
            // the loading dialog hiding and IsBusy turning false.
            Task.Run(async () =>
            {
                bool hasNetworkError = false;
                bool hasGeneralError = false;
                List<UiSetting> uiSettings = null;
                try
                {
                    // Exceptions are turned into flags here so the error dialogs can be shown from
                    // the main thread below.
                    uiSettings = await appData.GetUiSettingsParsedWithSelectionValues(ServiceClient, jobsite, Equipment);
                }
                catch (NoNetworkConnectionException)
                {
                    hasNetworkError = true;
                }
                catch (Exception)
                {
                    hasGeneralError = true;
                }

                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (hasNetworkError)
                    {
                        loadingDialog?.Hide();
                        await RSRApp.Instance.DialogService.ShowErrorDialogAsync(appData, AppResources.Error, AppResources.NoNetworkErrorMessage);
                        holderView.HideViewOnFullScreen(this.holderView, this.holderView);
                        return;
                    }
                    // A null result without an exception is handled like a general error.
                    if (uiSettings == null || hasGeneralError)
                    {
                        loadingDialog?.Hide();
                        await RSRApp.Instance.DialogService.ShowErrorDialogAsync(appData, AppResources.Error, AppResources.CommonErrorMessage);
                        holderView.HideViewOnFullScreen(this.holderView, this.holderView);
                        return;
                    }

                    // Builds one field per setting, in setting order, from the value stored in
                    // EditRecord. Only the SizeRequestID setting gets the equipment name.
                    // FillLocalValues runs on every field. When the created field's value is not
                    // the same object as the stored one, for example because a default was
                    // applied, FillValue writes it back.
                    fields = uiSettings.Select(us =>
                    {
                        object value = EditRecord?.GetValue(us);
                        string selectedEquipment = (us.Name == "SizeRequestID" ? (Equipment?.Name) : null);
                        WorkRequestField field = WorkRequestField.CreateInstance(this.fieldNavigate, us, value, selectedEquipment, isEdit);
                        EditRecord.FillLocalValues(field);
                        if (value != field.Value)
                        {
                            EditRecord.FillValue(field);
                        }
                        return field;
                    }).ToList();

                    var dialogService = RSRApp.Instance.DialogService;
                    foreach (WorkRequestField field in fields)
                    {
                        // The last argument is true when the field already has a value or the form
                        // is being edited. Only SuccessAndLoadValues triggers a selection load;
                        // these loads are awaited one at a time in field order, and the first
                        // failure closes the whole form.
                        if (field.UpdateFlags(fields, ServiceClient, jobsite, Equipment, field.Value != null || isEdit) != UpdateFlagsResult.SuccessAndLoadValues)
                        {
                            continue;
                        }
                        var result = await LoadSelectionValues(field, serviceClient, jobsite, Equipment, fields);
                        if (result.hasNetworkError)
                        {
                            loadingDialog?.Hide();
                            await dialogService.ShowErrorDialogAsync(appData, AppResources.RequestProcessment, AppResources.NoNetworkErrorMessage);
                            IsBusy = false;
                            holderView.HideViewOnFullScreen(this.holderView, this.holderView);
                            return;
                        }
                        if (result.hasGeneralError)
                        {
                            loadingDialog?.Hide();
                            await dialogService.ShowErrorDialogAsync(appData, AppResources.RequestProcessment, AppResources.ErrorLoadingRequiredRequestFields);
                            IsBusy = false;
                            holderView.HideViewOnFullScreen(this.holderView, this.holderView);
                            return;
                        }
                    }

                    // Handlers are attached only after all loading, so values set during setup are
                    // not treated as user edits; removing before adding keeps a single
                    // subscription per field.
                    foreach (WorkRequestField field in fields)
                    {
                        field.PropertyChanged -= Field_PropertyChanged;
                        field.PropertyChanged += Field_PropertyChanged;
                    }

                    // Fill Visible Fields
                    var visibleFields = fields.Where(p => p.IsVisible).OrderBy(p => p.UiSetting.SortOrder).ToList();
                    VisibleFields.Replace(visibleFields);

                    // An empty form counts as invalid, so Save stays disabled. Otherwise hidden
                    // fields are ignored: with three fields where one hidden field is invalid and
                    // two visible fields are valid, the result is true.
                    if (fields.Count == 0)
                    {
                        IsFormValid = false;
                    }
                    else
                    {
                        IsFormValid = fields.All(p => (p.IsVisible && p.IsValid) || !p.IsVisible);
                    }
                    Fields.Replace(fields);
                    loadingDialog.Hide();

                    IsBusy = false;
                });
            });
        }
        /// <summary>
        /// An async void event handler that reacts to three property names: Value, IsValid and
        /// IsVisible. Failures inside it can only surface through the dialogs it shows itself.
        /// </summary>
        private async void Field_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(WorkRequestField.Value)) // Value changed
            {
                // The value is written into EditRecord at once, and the field is marked
                // user-changed so that ChangeServiceClient will no longer overwrite it with a
                // default.
                WorkRequestField field = (WorkRequestField)sender;

                // Fill values
                EditRecord.FillValue(field);
                EditRecord.FillLocalValues(field);
                field.HasUserInvokedChange = true;

                // Check for dependencies and flags
                List<WorkRequestField> toLoadValues = new List<WorkRequestField>();
                // Flags are recomputed for every field, not only the sender, because any field may
                // depend on the one that changed; those returning SuccessAndLoadValues are
                // collected for reloading.
                foreach (WorkRequestField f in fields)
                {
                    var result = f.UpdateFlags(fields, ServiceClient, jobsite, Equipment, true);
                    if (result == UpdateFlagsResult.SuccessAndLoadValues)
                    {
                        toLoadValues.Add(f);
                    }
                }

                // Load dependenceis
                if (toLoadValues.Count > 0)
                {
                    // The loader is shown only when at least one field needs new selection values.
                    IsBusy = true;

                    loadingDialog?.Hide();
                    loadingDialog = await RSRApp.Instance.DialogService.ShowLoadingDialog(AppResources.Loading);

                    var dialogService = RSRApp.Instance.DialogService;
                    foreach (WorkRequestField fieldToLoad in toLoadValues)
                    {
                        var result = await LoadSelectionValues(fieldToLoad, serviceClient, jobsite, Equipment, fields);
                        bool hasNetworkError = result.hasNetworkError;
                        bool hasGeneralError = result.hasGeneralError;
                        if (hasNetworkError)
                        {
                            loadingDialog?.Hide();
                            await dialogService.ShowErrorDialogAsync(appData, AppResources.RequestProcessment, AppResources.NoNetworkErrorMessage);
                            IsBusy = false;
                            holderView.HideViewOnFullScreen(this.holderView, this.holderView);
                            return;
                        }
                        if (hasGeneralError)
                        {
                            loadingDialog?.Hide();
                            await dialogService.ShowErrorDialogAsync(appData, AppResources.RequestProcessment, AppResources.ErrorLoadingRequiredRequestFields);
                            IsBusy = false;
                            holderView.HideViewOnFullScreen(this.holderView, this.holderView);
                            return;
                        }
                    }
                    loadingDialog.Hide();
                    IsBusy = false;
                }
                // Any value edit puts the record back to Draft and marks unsaved changes, even
                // after a send.
                EditRecord.LocalStatus = WorkRequestSyncStatus.Draft;
                HasChanges = true;
            }
            else if (args.PropertyName == nameof(WorkRequestField.IsValid))
            {
                // Same validity rule as the initial load: only visible fields must be valid.
                IsFormValid = fields.All(p => (p.IsVisible && p.IsValid) || !p.IsVisible);
            }
            else if (args.PropertyName == nameof(WorkRequestField.IsVisible))
            {
                UpdateVisibleFields();
            }
        }
        /// <summary>
        /// Saves to the local table only. Returns false with no message when busy or when the form
        /// is invalid. An ID of 0 means the record was never stored, so it is inserted; otherwise
        /// it is updated. On an exception an error is shown and false is returned, and finally
        /// clears the dialog and IsBusy.
        /// </summary>
        public async Task<bool> SaveWorkRequest()
        {
            if (IsBusy) return false;
            IsBusy = true;
            if (!IsFormValid)
            {
                IsBusy = false;
                return false;
            }
            loadingDialog?.Hide();
            loadingDialog = await RSRApp.Instance.DialogService.ShowLoadingDialog(AppResources.SendingYourRequest);
            try
            {
                // Copies all field values into the record before persisting, so values are current
                // even if an earlier change event was missed.
                EditRecord.FillValues(fields);
                if (EditRecord.ID == 0)
                {
                    appData.WorkRequestSyncTable.InsertItemLocal(EditRecord);
                }
                else
                {
                    appData.WorkRequestSyncTable.UpdateItemLocal(EditRecord);
                }
                HasChanges = false;
            }
            catch (Exception ex)
            {
                await DisplayError(AppResources.RequestSendError + ": " + ex.Message);
                return false;
            }
            finally
            {
                loadingDialog.Hide();
                IsBusy = false;
            }
            return true;
        }
        /// <summary>
        /// Sends the record to the remote table together with the UiSetting of every field. Invalid
        /// forms get an okay dialog and return false. A successful result returns true, while an
        /// error result or an unexpected exception returns false after an error dialog.
        /// </summary>
        public async Task<bool> SendWorkRequest()
        {
            if (IsBusy) return false;
            IsBusy = true;
            var dialogService = RSRApp.Instance.DialogService;
            if (!IsFormValid)
            {
                await dialogService.ShowOkayDialogAsync(appData, AppResources.RequestProcessment, AppResources.RequestInvalidField);
                IsBusy = false;
                return false;
            }
            loadingDialog?.Hide();
            loadingDialog = await RSRApp.Instance.DialogService.ShowLoadingDialog(AppResources.SendingYourRequest);
            try
            {
                var result = await appData.WorkRequestSyncTable.InsertOrUpdateItemRemote(EditRecord, fields.Select(p => p.UiSetting).ToList());
                if (!result.IsError)
                {
                    loadingDialog.Hide();
                    return true;
                }
                else
                {
                    loadingDialog.Hide();
                    await dialogService.ShowErrorDialogAsync(appData, AppResources.RequestProcessment, AppResources.RequestSendError);
                    return false;
                }
            }
            catch (NoNetworkConnectionException nonetEx)
            {
                System.Console.WriteLine(nonetEx?.Message);
                loadingDialog.Hide();
                await dialogService.ShowErrorDialogAsync(appData, AppResources.RequestProcessment, AppResources.RequestSendNoNewtork);
                // No network returns true after the RequestSendNoNewtork message, so callers see
                // this case like a success.
                return true;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex?.Message);
                loadingDialog.Hide();
                await dialogService.ShowErrorDialogAsync(appData, AppResources.RequestProcessment, AppResources.RequestSendError);
                return false;
            }
            finally
            {
                loadingDialog.Hide();
                IsBusy = false;
            }
        }
        /// <summary>
        /// Same filter and sort as the initial load. It is called whenever a field raises
        /// IsVisible, so the bound list follows visibility rules.
        /// </summary>
        public void UpdateVisibleFields()
        {
            var visibleFields = fields.Where(p => p.IsVisible).OrderBy(p => p.UiSetting.SortOrder).ToList();
            VisibleFields.Replace(visibleFields);
        }
        /// <summary>
        /// True only when there are unsaved changes and the new client differs in either ID.
        /// Example: HasChanges true, same ServiceClientID but a different ContractorID returns
        /// true; HasChanges false always returns false.
        /// </summary>
        public bool NeedsServiceClientChangeConfirmation(ServiceClient newServiceClient)
        {
            return HasChanges && (serviceClient.ServiceClientID != newServiceClient.ServiceClientID || serviceClient.ContractorID != newServiceClient.ContractorID);
        }

        /// <summary>
        /// A field with no ValueSourceURL succeeds at once without any fetch. Otherwise
        /// LazyLoadUiSetting runs on the thread pool, and its exceptions become the network or
        /// general flags with success false. On success the await resumes on the caller's context,
        /// so SetSelectionValues runs on the main thread for both callers here.
        /// </summary>
        private async Task<(bool hasNetworkError, bool hasGeneralError, bool success)> LoadSelectionValues(WorkRequestField field, ServiceClient serviceClient,
            Jobsite jobsite, EquipmentSize equipment, List<WorkRequestField> fields)
        {
            if (field.UiSetting.ValueSourceURL.IsNullOrWhitespace())
            {
                return (false, false, true);
            }

            bool hasNetworkError = false;
            bool hasGeneralError = false;
            List<UiSettingUniversalDataDto> values = null;
            // Logs the managed thread ID before and after the await, so the context switch around
            // the background fetch can be checked.
            System.Console.WriteLine("UI Thread " + System.Threading.Thread.CurrentThread.ManagedThreadId);
            try
            {
                values = await Task.Run(() =>
                {
                    return appData.LazyLoadUiSetting(field.UiSetting.ValueSourceURL, field.UiSetting.ValueSourceURLParams, serviceClient, jobsite, equipment, fields);
                });
            }
            catch (NoNetworkConnectionException)
            {
                hasNetworkError = true;
            }
            catch (Exception)
            {
                hasGeneralError = true;
            }
            if (hasNetworkError || hasGeneralError)
            {
                return (hasNetworkError, hasGeneralError, false);
            }

            System.Console.WriteLine("UI Thread " + System.Threading.Thread.CurrentThread.ManagedThreadId);
            field.SetSelectionValues(values, appData, fields, serviceClient, jobsite, equipment);
            return (hasNetworkError, hasGeneralError, true);
        }
    }
}
