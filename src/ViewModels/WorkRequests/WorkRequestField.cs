using RapidServiceRequest.Common;
using RapidServiceRequest.Data;
using RapidServiceRequest.Dto;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Models;
using RapidServiceRequest.Resx;
using RapidServiceRequest.Views.Controls;
using RapidServiceRequest.Views.WorkRequests;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Xamarin.Forms;

namespace RapidServiceRequest.ViewModels.WorkRequests
{
    /// <summary>
    /// work request field model
    /// </summary>
    public abstract class WorkRequestField : INotifyPropertyChanged
    {
        /// <summary>
        /// The cached icon is stored in "icon". Null means it is not resolved yet, so the getter
        /// works it out again.
        /// </summary>
        private UiSetting uiSetting;
        private object value;
        private bool isVisible;
        private bool isActive;
        private bool isValid;
        private bool isTooltipOpen;
        private string icon;
        private bool hasUserInvokedChange;
        private bool displayError;

        /// <summary>
        /// Gets work request field type.
        /// </summary>
        public abstract int Type { get; }

        /// <summary>
        /// Gets or sets the ui setting.
        /// </summary>
        /// <value>The ui setting.</value>
        public UiSetting UiSetting
        {
            get => uiSetting;
            private set 
            {
                if (uiSetting == value)
                {
                    return;
                }

                uiSetting = value; 
                // Clearing the cached icon forces Icon to be recomputed from the new setting. All
                // the properties derived from the setting are then re-announced.
                icon = null; 

                OnPropertyChanged();
                OnPropertyChanged(nameof(Icon));
                OnPropertyChanged(nameof(IconType));
                OnPropertyChanged(nameof(IconSize));
                OnPropertyChanged(nameof(IconPadding));
                OnPropertyChanged(nameof(IconFont));
                OnPropertyChanged(nameof(WatermarkText));
                OnPropertyChanged(nameof(IsReadOnly));
                OnPropertyChanged(nameof(HasTooltip));
                OnPropertyChanged(nameof(TooltipText));
                OnPropertyChanged(nameof(ErrorMessage));
                OnPropertyChanged(nameof(DisplayLabel));
            }
        }

        public virtual string Icon
        {
            get
            {
                // A resolved icon is cached until UiSetting changes. A failed or empty result
                // stays null and is recomputed on the next read.
                if (icon != null)
                {
                    return icon;
                }

                // This is true only when a setting exists and its icon is blank. In that case the
                // field shows the "info" icon if it has a tooltip, and no icon otherwise.
                if (UiSetting?.Icon.IsNullOrWhitespace() ?? false)
                {
                    if (HasTooltip)
                    {
                        icon = "info";
                    }
                    else
                    {
                        icon = null;
                    }

                    return icon;
                }

                if (IconType == IconFontType.Material)
                {
                    icon = UiSetting.Icon;
                }
                else
                {
                    try
                    {
                        // Non-Material icon fonts store the glyph as a hex code point. For
                        // example, "E5CA" becomes the single character U+E5CA.
                        var val = int.Parse(UiSetting.Icon, System.Globalization.NumberStyles.AllowHexSpecifier);
                        icon = ((char)val).ToString();
                    }
                    catch (Exception)
                    {
                    }
                }

                return icon;
            }
        }

        public virtual IconFontType IconType => UiSetting?.IconType ?? (HasTooltip ? IconFontType.Material : IconFontType.Unknown);
        public double IconSize => IconType.ToFontSize();
        public Thickness IconPadding => IconType.ToPadding();
        public string IconFont => IconType.ToFontFamily();

        public virtual string WatermarkText
        {
            get
            {
                if (UiSetting == null)
                {
                    return string.Empty;
                }

                if (UiSetting.Label.IsNullOrWhitespace())
                {
                    return string.Empty;
                }

                if (UiSetting.IsRequired)
                {
                    return UiSetting.Label + " *";
                }
                else
                {
                    return UiSetting.Label;
                }
            }
        }

        public bool HasTooltip => !(UiSetting?.TipText.IsNullOrWhitespace() ?? false);
        public string TooltipText => UiSetting?.TipText;
        public ICommand TooltipTappedCommand { get; }
        public ICommand IconTappedCommand { get; }

        public bool IsTooltipOpen
        {
            get => isTooltipOpen;
            set
            {
                if (isTooltipOpen == value)
                {
                    return;
                }

                isTooltipOpen = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(DisplayLabel));

                if (isTooltipOpen)
                {
                    // An opened tooltip closes itself after 3 seconds. Returning false makes the
                    // timer fire only once.
                    Device.StartTimer(TimeSpan.FromSeconds(3), () =>
                    {
                        // Closing is posted to the main thread because the setter raises
                        // PropertyChanged for bound UI.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            IsTooltipOpen = false;
                        });
                        return false;
                    });
                }
            }
        }

        /// <summary>
        /// Read-only flag - belongs to presentation layer
        /// </summary>
        public bool IsReadOnly => UiSetting.IsReadOnly;

        /// <summary>
        /// Visibility flag - belongs to presentation layer
        /// </summary>
        public bool IsVisible
        {
            get => isVisible; 
            private set 
            {
                if (isVisible == value)
                {
                    return;
                }

                isVisible = value; 
                OnPropertyChanged(); 
            }
        }

        /// <summary>
        /// Enabled flag - belongs to presentation layer
        /// </summary>
        public bool IsActive
        {
            get => isActive; 
            private set 
            {
                if (isActive == value)
                {
                    return;
                }

                isActive = value; 
                OnPropertyChanged();
                OnPropertyChanged(nameof(FieldState));
            }
        }

        /// <summary>
        /// Valid flag - belongs to presentation layer
        /// </summary>
        public bool IsValid
        {
            get => isValid; 
            private set 
            {
                if (isValid == value)
                {
                    return;
                }

                isValid = value; 
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// get or set field value
        /// </summary>
        public virtual object Value
        {
            get => value;
            set
            {
                // The incoming value is cast with the setting first, so values that are equal
                // after casting raise no notification and keep LastValueSet unchanged.
                var val = UiSetting.ValueCast(value, null);

                if(this.value.IsEqualTo(val))
                {
                    return;
                }

                this.value = val;
                // The timestamp records when the value last changed. Callers use it to update
                // fields in the order their values were set.
                LastValueSet = DateTime.Now;
                OnPropertyChanged();
                OnPropertyChanged(nameof(DisplayLabel));
            }
        }

        /// <summary>
        /// get or set field value without firing PropertyChange
        /// </summary>
        public virtual object ValueNoNotify
        {
            get => value;
            set
            {
                var val = UiSetting.ValueCast(value, null);

                if (this.value.IsEqualTo(val))
                {
                    return;
                }

                this.value = val;
                LastValueSet = DateTime.Now;
                // DisplayLabel is still raised here so the floating label keeps up with the value
                // even when Value itself is not announced.
                OnPropertyChanged(nameof(DisplayLabel));
            }
        }

        public bool HasUserInvokedChange
        {
            get => hasUserInvokedChange;
            set
            {
                if (hasUserInvokedChange == value)
                {
                    return;
                }

                hasUserInvokedChange = value; 
                OnPropertyChanged(); 
            }
        }   

        /// <summary>
        /// Display error flag - belongs to presentation layer
        /// </summary>
        public bool DisplayError
        {
            get => displayError; 
            set 
            {
                if (displayError == value)
                {
                    return;
                }

                displayError = value; 
                OnPropertyChanged();
                OnPropertyChanged(nameof(FieldState));
            }
        }

        /// <summary>
        /// Edit mode value preview
        /// </summary>
        public virtual string EditValuePreview => UiSetting.ValueDisplay(Value);

        /// <summary>
        /// Summary view mode value preview
        /// </summary>
        public virtual string SummaryValuePreview => UiSetting.ValueDisplay(Value);

        /// <summary>
        /// mimic material design behaviour: 
        /// if watermark = null or not visible then label = watermark
        /// else if value is not null then label = value
        /// </summary>
        public bool DisplayLabel
        {
            // For example, the label shows for the value "abc" with watermark "Name *". It hides
            // for the value "", a null value, a blank watermark, or while the tooltip is open.
            get => 
                !IsTooltipOpen && 
                Value != null && 
                !WatermarkText.IsNullOrWhitespace() && 
                (!(Value is string valueString) || !valueString.IsNullOrWhitespace());
        }

        /// <summary>
        /// determines current state of the field
        /// </summary>
        public FieldState FieldState
        {
            get
            {
                // An error takes precedence over the disabled state.
                if (DisplayError)
                {
                    return FieldState.Error;
                }
                else if (!IsActive)
                {
                    return FieldState.Disabled;
                }
                
                return FieldState.Enabled;
            }
        }

        /// <summary>
        /// most recent set state, use to avoid parameter order dependancies when updating the fields.
        /// for example. when changing work type, the related field changes to DBA, but the transports field is updated first
        /// during updating field flags, the transports field gets deselected because the related field is not yet set to DBA
        /// we need to make sure we are updating the related field first so the transports field display and validation can be updated.
        /// </summary>
        public DateTime? LastValueSet { get; set; }

        /// <summary>
        /// Validation message - use to interact with presentation layer
        /// </summary>
        public string ErrorMessage
        {
            get => UiSetting?.ValidationMessage ?? AppResources.GenericValidationMessage;
        }

        public WorkRequestField(UiSetting us, object value = null, bool isEdit = false)
        {
            // UiSetting must be set before Value, because the Value setter casts through it.
            UiSetting = us;

            // Dates arrive in UTC and are kept in local time.
            if (value is DateTime date)
            {
                value = date.UtcToLocal();
            }

            //set default value
            if (value == null && !isEdit)
            {
                Value = us.DefaultValueParsed;
            }
            else
            {
                Value = value;
            }

            TooltipTappedCommand = new Command(() =>
            {
                IsTooltipOpen = !IsTooltipOpen;
            });

            IconTappedCommand = new Command(() =>
            {
                ProcessIconTapCommand();
            });
        }

        public virtual void ProcessIconTapCommand()
        {
            IsTooltipOpen = !IsTooltipOpen;
        }

        #region property changed
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// work request field factory
        /// </summary>
        /// <param name="fieldNavigate">reference to WorkRequestPage</param>
        /// <param name="us">ui setting</param>
        /// <returns></returns>
        public static WorkRequestField CreateInstance(IWorkRequestFieldNavigate fieldNavigate, UiSetting us, object value = null, string valueByName = null, bool isEdit = false)
        {
            if (isEdit)
            {
                //if edit mode is desired, clear out the names and use Id
                valueByName = null;
            }

            // The order of these checks matters. An "input" that has selection values or lazy
            // loading becomes a list selection before the plain input check is reached.
            if (us.Type == "option")//radio buttons
            {
                return new WorkRequestFieldOptionGroup(us, value, isEdit);
            }

            if (us.Type == "label")
            {
                return new WorkRequestFieldLabel(us, value, isEdit);
            }

            if (us.Type == "select")//droplist from external size
            {
                return new WorkRequestFieldListSelection(fieldNavigate, us, value, valueByName, isEdit, false);
            }

            if (us.Type == "input")
            {
                if((us.SelectionValues?.Count ?? 0) > 0 || us.LazyLoadingSelection)
                {
                    return new WorkRequestFieldListSelection(fieldNavigate, us, value, valueByName, isEdit, true);
                }
            }

            if (us.Type == "switch")//bool switch
            {
                return new WorkRequestFieldSwitch(us, value, isEdit);
            }

            if (us.Type == "input")//input field
            {
                return new WorkRequestFieldEntryInput(us, value, isEdit);
            }

            if (us.Type == "date") 
            {
                return new WorkRequestFieldDatePicker(us, value, isEdit);
            }

            if (us.Type == "time")
            {
                return new WorkRequestFieldTimePicker(us, value, isEdit);
            }

            // An unknown setting type is rejected instead of producing a field.
            throw new Exception("Invalid field type");
        }

        public virtual UpdateFlagsResult UpdateFlags(List<WorkRequestField> fields, ServiceClient serviceClient, Jobsite jobsite, EquipmentSize equipment, bool updateValidation = true)
        {
            var result = UpdateFlagsResult.SuccessAndNoActionNeeded;
            // A null from VisualizeFieldInternal means no display rules apply, so the field falls
            // back to the static hidden flag from its setting.
            var display = VisualizeFieldInternal(fields) ?? !UiSetting.IsHidden;
            bool hideError = false;
            
            //by default the fields are set in xaml as if they are always available
            if(IsVisible && !display && Value != null)
            {
                //clean out the value when switching it off
                Value = null;
                HasUserInvokedChange = false;
                OnPropertyChanged(nameof(EditValuePreview));
                OnPropertyChanged(nameof(SummaryValuePreview));
            }

            //if the user just set the value of this field, we dont want to hide it from them.
            if (display && !IsVisible)
            {
                //hide this, its the first time its just being visible
                hideError = true;
            }

            IsVisible = display;

            // Like visibility, a null from ActivateFieldInternal falls back to the setting's
            // read-only flag.
            var active = ActivateFieldInternal(fields) ?? !UiSetting.IsReadOnly;

            //if controlling field was changed, look for a related display field and reload
            //if the display field is visible, ie it is already active.
            //loading values needs to be defered until ui is loaded, otherwise it causes lag.
            if (((NeedsReloadOfRelatedDataByValueChange(fields) && IsActive) || (active && !IsActive)))
            {
                // Only lazily loaded lists that are visible ask the caller to load values. The
                // caller does the load later so it does not slow the UI while it is being built.
                if (UiSetting.LazyLoadingSelection && IsVisible)
                {
                    result = UpdateFlagsResult.SuccessAndLoadValues;
                }
            }
                

            IsActive = active;
            // The error flag is cleared on every pass and set again only after validation, so a
            // hidden field or a pass that skips validation never leaves an old error showing.
            DisplayError = false;
            
            // A hidden field always counts as valid so it cannot block the form.
            if(!IsVisible)
            {
                IsValid = true;
                return result;
            }

            if(updateValidation)
            {
                //validate
                bool valid = ValidateFieldInternal(fields);

                //is required
                if (UiSetting.IsRequired)
                {
                    // A required field also needs a value whose string form is not blank. For
                    // example, null or "  " fails, while 0 or false passes.
                    valid &= Value?.ToString().IsNullOrWhitespace() == false;
                }

                IsValid = valid;
                if (!hideError)
                {
                    // Errors are shown only after the user has changed the field, so untouched
                    // required fields are not marked red when the form opens.
                    DisplayError = HasUserInvokedChange && !IsValid;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets an optional result for field visibility based on the UiSetting.Display.
        /// UiSetting.DisplayOr determines if it should use AND or OR operator witin the UiSetting.Display. if assumes and by default
        /// </summary>
        /// <param name="fields"></param>
        /// <returns></returns>
        private bool? VisualizeFieldInternal(List<WorkRequestField> fields)
        {
            if (UiSetting.Display?.Count == 0)
            {
                return null;
            }

            // ToDictionary throws if two fields share a setting Name, so field names must be
            // unique in the list.
            var dictionaryFields = fields.ToDictionary(p => p.UiSetting.Name, p => p);
            int conditionCount = 0;

            foreach (var field in UiSetting.Display)
            {
                // A referenced field that is not in the list, or that has a null value, never
                // counts as a met condition.
                if (dictionaryFields.TryGetValue(field.Field, out WorkRequestField refernenceField))
                {
                    var valToEvaluate = refernenceField.UiSetting.ValueCast(refernenceField.Value, null);
                    if (valToEvaluate != null)
                    {
                        if (!field.ValueRegex.IsNullOrWhitespace())
                        {
                            // The pattern is wrapped in word boundaries, so a whole-word match is
                            // required. For example, "DBA" matches "DBA" and "X DBA" but not
                            // "DBAX".
                            var rg = Regex.Match(valToEvaluate.ToString(), @"\b(?:" + field.ValueRegex + @")\b");

                            //as of 0.9.3.0, value matching has been changed from optional to required
                            var comparisonFailed = field.RequiredCompareResult ? rg.Length <= 0 : rg.Length > 0;
                            if (!comparisonFailed)
                            {
                                conditionCount++;
                            }
                        }
                        else if (valToEvaluate != null)//use else to avoid checking for empty string and null
                        {
                            conditionCount++;
                        }
                    }
                }
            }

            // With AND, every entry in Display must be met. With OR, at least one must be met.
            if (!UiSetting.DisplayOr)
            {
                //AND
                return conditionCount == UiSetting.Display.Count;
            }
            else
            {
                //OR
                return conditionCount <= UiSetting.Display.Count && conditionCount > 0;
            }
        }

        /// <summary>
        /// Gets an optional result for field activation based on the UiSetting.Activate. 
        /// UiSetting.ActivateOr determines if it should use AND or OR operator witin the UiSetting.Activate. if assumes and by default
        /// </summary>
        /// <param name="fields"></param>
        /// <returns></returns>
        private bool? ActivateFieldInternal(List<WorkRequestField> fields)
        {
            if (UiSetting.Activate?.Count == 0)
            {
                return null;
            }

            // Field names must be unique here as well, or ToDictionary throws.
            var dictionaryFields = fields.ToDictionary(p => p.UiSetting.Name, p => p);
            int conditionCount = 0;

            foreach (var field in UiSetting.Activate)
            {
                if(dictionaryFields.TryGetValue(field.Field, out WorkRequestField refernenceField))
                {
                    var valToEvaluate = refernenceField.UiSetting.ValueCast(refernenceField.Value, null);
                    if (valToEvaluate != null)
                    {
                        if (!field.ValueRegex.IsNullOrWhitespace())
                        {
                            // This uses the same whole-word match as the display rules. For
                            // example, "DBA" does not match "DBAX".
                            var rg = Regex.Match(valToEvaluate.ToString(), @"\b(?:" + field.ValueRegex + @")\b");

                            //as of 0.9.3.0, value matching has been changed from optional to required
                            var comparisonFailed = field.RequiredCompareResult ? rg.Length <= 0 : rg.Length > 0;
                            if (!comparisonFailed)
                            {
                                conditionCount++;
                            }
                        }
                        else if (valToEvaluate != null)//use else to avoid checking for empty string and null
                        {
                            conditionCount++;
                        }
                    }
                }
            }

            // With AND, every entry in Activate must be met. With OR, at least one must be met.
            if (!UiSetting.ActivateOr)
            {
                //AND
                return conditionCount == UiSetting.Activate.Count;
            }
            else
            {
                //OR
                return conditionCount <= UiSetting.Activate.Count && conditionCount > 0;
            }
        }

        /// <summary>
        /// Advanced validation based on UiSettings
        /// </summary>
        /// <param name="fields"></param>
        /// <returns></returns>
        protected virtual bool ValidateFieldInternal(List<WorkRequestField> fields)
        {
            // An optional field left empty skips every comparison and length rule.
            if(!UiSetting.IsRequired && Value == null)
            {
                return true;
            }

            var valToEvaluate = UiSetting.ValueCast(Value, null);
            // Cross-field rules look up other fields by setting Name and compare against those
            // fields' current values.
            var dictionaryFields = fields.ToDictionary(p => p.UiSetting.Name, p => p.Value);

            // Each rule list is checked in turn and the first failed rule returns false. For
            // example, with LT holding 10 and GTE holding 1, a value of 10 fails the first check.
            foreach (var item in UiSetting.LT)
            {
                if (!valToEvaluate.IsLessThan(UiSetting.ValueCast(item, null)))
                {
                    return false;
                }
            }

            foreach (var item in UiSetting.GT)
            {
                if (!valToEvaluate.IsGreaterThan(UiSetting.ValueCast(item, null)))
                {
                    return false;
                }
            }

            foreach (var item in UiSetting.LTE)
            {
                if (!valToEvaluate.IsLessThanOrEqual(UiSetting.ValueCast(item, null)))
                {
                    return false;
                }
            }

            foreach (var item in UiSetting.GTE)
            {
                if (!valToEvaluate.IsGreaterThanOrEqual(UiSetting.ValueCast(item, null)))
                {
                    return false;
                }
            }

            // Cross-field rules name another field. A name that is not in the list fails
            // validation instead of being ignored.
            foreach (var field in UiSetting.LTF)
            {
                if(!dictionaryFields.TryGetValue(field, out var fieldValue))
                {
                    return false;//this case should never happen, configuration error
                }
                if (!valToEvaluate.IsLessThan(UiSetting.ValueCast(fieldValue, null)))
                {
                    return false;
                }
            }

            foreach (var field in UiSetting.GTF)
            {
                if (!dictionaryFields.TryGetValue(field, out var fieldValue))
                {
                    return false;//this case should never happen, configuration error
                }
                if (!valToEvaluate.IsGreaterThan(UiSetting.ValueCast(fieldValue, null)))
                {
                    return false;
                }
            }

            foreach (var field in UiSetting.LTEF)
            {
                if (!dictionaryFields.TryGetValue(field, out var fieldValue))
                {
                    return false;//this case should never happen, configuration error
                }
                if (!valToEvaluate.IsLessThanOrEqual(UiSetting.ValueCast(fieldValue, null)))
                {
                    return false;
                }
            }

            foreach (var field in UiSetting.GTEF)
            {
                if (!dictionaryFields.TryGetValue(field, out var fieldValue))
                {
                    return false;//this case should never happen, configuration error
                }
                if (!valToEvaluate.IsGreaterThanOrEqual(UiSetting.ValueCast(fieldValue, null)))
                {
                    return false;
                }
            }

            foreach (var field in UiSetting.GTEF)
            {
                if (!dictionaryFields.TryGetValue(field, out var fieldValue))
                {
                    return false;//this case should never happen, configuration error
                }
                if (!valToEvaluate.IsGreaterThanOrEqual(UiSetting.ValueCast(fieldValue, null)))
                {
                    return false;
                }
            }

            // Each Maxchar entry is a length limit checked against the value, and every entry must
            // hold.
            foreach (var item in UiSetting.Maxchar)
            {
                if (!valToEvaluate.IsStringsLengthLessOrEqual(item))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Determines whether this instance has changed since [Value] were updated.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance has been changed; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool NeedsReloadOfRelatedDataByValueChange(List<WorkRequestField> fields)
        {
            return false;
        }

        /// <summary>
        /// used to filter values in selection list
        /// </summary>
        public virtual void SetSelectionValues(
            List<UiSettingUniversalDataDto> values, 
            AppData appData, 
            List<WorkRequestField> fields, 
            ServiceClient serviceClient, 
            Jobsite jobsite, 
            EquipmentSize equipment)
        {
        }
    }
}
