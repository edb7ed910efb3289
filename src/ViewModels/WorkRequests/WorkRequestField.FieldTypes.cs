/*
 * Provides the concrete view models for a work request form, one class per field kind, each
 * returning a numeric code from WorkRequestFieldType and adding its own preview text, validation
 * or selection handling on top of the shared base. List and option-group fields store a key in
 * Value and resolve it back to a selection entry through ValueObject. The list field also merges
 * freshly loaded selection values with manually entered ones, and falls back to a default when the
 * current value disappears. A converter maps field states to colors, and a small result class
 * carries the outcome of a selection load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using RapidServiceRequest.Common;
using RapidServiceRequest.Data;
using RapidServiceRequest.Dto;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Models;
using RapidServiceRequest.Resx;
using RapidServiceRequest.Views.Controls;
using RapidServiceRequest.Views.WorkRequests;
using Xamarin.Forms;
using Color = System.Drawing.Color;

namespace RapidServiceRequest.ViewModels.WorkRequests
{
	/// <summary>
	/// Selection field whose Value holds a cast key from UiSetting.SelectionValues; a tap opens the
	/// auto-suggest picker through the injected navigation interface.
	/// </summary>
	public class WorkRequestFieldListSelection : WorkRequestField
	{
		public ICommand TapCommand { get; }

		private IWorkRequestFieldNavigate fieldNavigate;
		private bool allowManualInput;

		public WorkRequestFieldListSelection(IWorkRequestFieldNavigate fieldNavigate, UiSetting us, object value = null, string valueByName = null, bool isEdit = false, bool allowManualInput = false) : base(us, value, isEdit)
		{
			this.fieldNavigate = fieldNavigate;
			this.allowManualInput = allowManualInput;
			if (!UiSetting.LazyLoadingSelection)
			{
				// With preloaded (non-lazy) values, an incoming Value that matches no entry's cast
				// key is replaced by the parsed default if that default is an entry, and cleared
				// otherwise. Example: entries keyed "1" and "2", value 5, default 2 gives 2.
				if (UiSetting.SelectionValues?.Count > 0 && Value != null && UiSetting.SelectionValues.All(p => !Equals(UiSetting.ValueCast(p.Key), Value)))
				{
					if (UiSetting.SelectionValues.Any(p => Equals(UiSetting.ValueCast(p.Key), us.DefaultValueParsed)))
					{
						Value = us.DefaultValueParsed;
					}
					else
					{
						Value = null;
					}
				}
			}

			// A non-empty display name overrides the value chosen above: the first entry whose
			// Value text equals it supplies the key.
			if (!valueByName.IsNullOrWhitespace() && !UiSetting.LazyLoadingSelection)
			{
				var e = UiSetting.SelectionValues?.FirstOrDefault(p => p.Value == valueByName);
				if (e != null)
				{
					Value = UiSetting.ValueCast(e.Key);
				}
			}

			// When manual input is allowed, a value that matches no entry becomes a synthetic
			// entry whose key and text are both Value.ToString(). It is flagged IsFromManualInput
			// so SetSelectionValues keeps it on reload; this adds to the UiSetting's own list.
			if (allowManualInput && Value != null)
			{
				var e = UiSetting?.SelectionValues?.FirstOrDefault(p => Equals(UiSetting.ValueCast(p.Key), Value));
				if (e == null)
				{
					e = new UiSettingUniversalDataDto { Key = Value.ToString(), Value = Value.ToString(), IsFromManualInput = true };
					UiSetting.SelectionValues = UiSetting.SelectionValues ?? new List<UiSettingUniversalDataDto>();
					UiSetting.SelectionValues.Add(e);
				}
			}

			TapCommand = new Command(() =>
			{
				if (IsActive && UiSetting.SelectionValues != null)
				{
					// The last argument is true only for optional fields, so the picker's
					// behaviour depends on whether the field is required.
					this.fieldNavigate.NavigateToAutoSuggest(this, this.allowManualInput, !UiSetting.IsRequired);
				}
			});

			//Auto select single range values when create new request
			if (ValueObject == null)
			{
				// When nothing resolves and exactly one entry exists, that entry is selected, and
				// the ValueObject setter raises all the change notifications.
				if (UiSetting.SelectionValues?.Count == 1)
				{
					ValueObject = UiSetting.SelectionValues.FirstOrDefault();
				}
			}
		}

		public override int Type => WorkRequestFieldType.ListSelection;

		/// <summary>
		/// Falls back to the watermark whenever Value resolves to no entry, including a set value
		/// that has no matching key.
		/// </summary>
		public override string EditValuePreview => ValueObject?.Value ?? WatermarkText;

		public override string SummaryValuePreview => ValueObject?.Value ?? string.Empty;

		public override string Icon
		{
			get
			{
				// Location-format fields with coordinates swap the base icon and icon type for a
				// solid icon-font glyph.
				if (UiSetting.Format == "location" && ValueObject?.LocationCoordinates != null)
				{
					return "\uF3C5";
				}

				return base.Icon;
			}
		}

		public override IconFontType IconType
		{
			get
			{
				if (UiSetting.Format == "location" && ValueObject?.LocationCoordinates != null)
				{
					return IconFontType.AwesomeSolid;
				}

				return base.IconType;
			}
		}

		/// <summary>
		/// The getter does a linear search on cast keys. The setter raises notifications for every
		/// derived property, since each of them reads ValueObject.
		/// </summary>
		public UiSettingUniversalDataDto ValueObject
		{
			get
			{
				if (Value == null) return null;
				return UiSetting?.SelectionValues?.FirstOrDefault((p) => Equals(UiSetting.ValueCast(p.Key), Value));
			}
			set
			{
				if (value != null)
				{
					Value = UiSetting.ValueCast(value.Key);
				}
				else
				{
					Value = null;
				}
				OnPropertyChanged();
				OnPropertyChanged(nameof(EditValuePreview));
				OnPropertyChanged(nameof(SummaryValuePreview));
				OnPropertyChanged(nameof(IsPreviewEnabled));
				OnPropertyChanged(nameof(Icon));
				OnPropertyChanged(nameof(IconType));
				OnPropertyChanged(nameof(IconSize));
				OnPropertyChanged(nameof(IconPadding));
				OnPropertyChanged(nameof(IconFont));
			}
		}

		public bool IsPreviewEnabled => ValueObject != null;

		/// <summary>
		/// Runs the base update first, then repeats the single-entry auto-select, this time only
		/// for visible fields.
		/// </summary>
		public override UpdateFlagsResult UpdateFlags(List<WorkRequestField> fields, ServiceClient serviceClient, Jobsite jobsite, EquipmentSize equipment, bool updateValidation = true)
		{
			var result = base.UpdateFlags(fields, serviceClient, jobsite, equipment, updateValidation);

			//Auto select single range values when create new request
			if (ValueObject == null)
			{
				if (UiSetting.SelectionValues?.Count == 1 && IsVisible)
				{
					ValueObject = UiSetting.SelectionValues.FirstOrDefault();
				}
			}

			return result;
		}

		protected override bool NeedsReloadOfRelatedDataByValueChange(List<WorkRequestField> fields)
		{
			// ToDictionary throws if two fields share a UiSetting.Name. Activations that name no
			// field in the list are skipped.
			var fieldsByName = fields.ToDictionary(p => p.UiSetting.Name, p => p);
			foreach (var activation in UiSetting.Activate)
			{
				if (fieldsByName.TryGetValue(activation.Field, out var activatingField))
				{
					// A reload is needed once an activating field was set after this field's
					// values were last loaded. A field never loaded compares against
					// DateTime.MinValue, so any recorded set time triggers it.
					if (activatingField.LastValueSet != null && activatingField.LastValueSet.Value > (UiSetting.LastSelectionValuesLoad ?? DateTime.MinValue))
					{
						return true;
					}
				}
			}

			return base.NeedsReloadOfRelatedDataByValueChange(fields);
		}

		public override void SetSelectionValues(List<UiSettingUniversalDataDto> values, AppData appData, List<WorkRequestField> fields, ServiceClient serviceClient, Jobsite jobsite, EquipmentSize equipment)
		{
			// A null values list leaves everything but the empty-list initialisation unchanged.
			UiSetting.SelectionValues = UiSetting.SelectionValues ?? new List<UiSettingUniversalDataDto>();
			if (values != null)
			{
				// Loaded entries replace the previously loaded ones, while manual entries survive;
				// the timestamp feeds NeedsReloadOfRelatedDataByValueChange.
				UiSetting.SelectionValues.RemoveAll(p => !p.IsFromManualInput);
				UiSetting.SelectionValues.AddRange(values);
				UiSetting.LastSelectionValuesLoad = DateTime.Now;

				// The check runs against the freshly loaded values and the kept manual entries, so
				// a value that exists only as a manual entry is not cleared here.
				if (Value != null && UiSetting.SelectionValues.All(p => !Equals(UiSetting.ValueCast(p.Key), Value)))
				{
					// The value is cleared through ValueNoNotify, and the default is re-parsed
					// against the current context so the step below can use it.
					ValueNoNotify = null;
					UiSetting.ParseDefaultValue(serviceClient, appData.LoggedUser, jobsite, equipment, fields);
				}

				// Only when the user has not changed the field is an empty value filled with the
				// default. Previews are notified by hand because Value is set directly rather than
				// through ValueObject.
				if (!HasUserInvokedChange)
				{
					Value = Value ?? UiSetting.DefaultValueParsed;
					OnPropertyChanged(nameof(EditValuePreview));
					OnPropertyChanged(nameof(SummaryValuePreview));
					OnPropertyChanged(nameof(IsPreviewEnabled));
				}
			}
		}

		public override async void ProcessIconTapCommand()
		{
			// Location entries with coordinates open an external map, passing Item1 then Item2;
			// every other case defers to the base tap handling.
			if (UiSetting.Format == "location" && ValueObject?.LocationCoordinates != null)
			{
				await ExternalAppHelper.OpenMapOnLocation(ValueObject.LocationCoordinates.Value.Item1, ValueObject.LocationCoordinates.Value.Item2);
			}
			else
			{
				base.ProcessIconTapCommand();
			}
		}
	}

	public class WorkRequestFieldDatePicker : WorkRequestField
	{
		public WorkRequestFieldDatePicker(UiSetting us, object value = null, bool isEdit = false) : base(us, value, isEdit)
		{
		}

		public override int Type => WorkRequestFieldType.DatePicker;

		protected override bool ValidateFieldInternal(List<WorkRequestField> fields)
		{
			if (UiSetting.IsRequired)
			{
				// A required date passes only if Value's string form parses as a DateTime, so null
				// fails. Base rules then apply.
				if (!DateTime.TryParse(Value?.ToString(), out _))
				{
					return false;
				}
			}

			return base.ValidateFieldInternal(fields);
		}

		/// <summary>
		/// The current UTC time, exposed for the date control's binding.
		/// </summary>
		public DateTime StartDate => DateTime.UtcNow;
	}

	public class WorkRequestFieldTimePicker : WorkRequestField
	{
		public WorkRequestFieldTimePicker(UiSetting us, object value = null, bool isEdit = false) : base(us, value, isEdit)
		{
		}

		public override int Type => WorkRequestFieldType.TimePicker;

		protected override bool ValidateFieldInternal(List<WorkRequestField> fields)
		{
			if (UiSetting.IsRequired)
			{
				// Same rule as the date picker: a required time must parse as a DateTime.
				if (!DateTime.TryParse(Value?.ToString(), out _))
				{
					return false;
				}
			}

			return base.ValidateFieldInternal(fields);
		}
	}

	public class WorkRequestFieldSwitch : WorkRequestField
	{
		public WorkRequestFieldSwitch(UiSetting us, object value = null, bool isEdit = false) : base(us, value, isEdit)
		{
		}

		public override int Type => WorkRequestFieldType.Switch;

		public override string EditValuePreview
		{
			// Any Value that is not a bool, including null, previews as No.
			get { return (Value as bool? ?? false) ? AppResources.Yes : AppResources.No; }
		}

		public override string SummaryValuePreview
		{
			get { return (Value as bool? ?? false) ? AppResources.Yes : AppResources.No; }
		}

		protected override bool ValidateFieldInternal(List<WorkRequestField> fields)
		{
			if (UiSetting.IsRequired)
			{
				// A required switch needs a string form that parses as a bool, so null fails while
				// false passes.
				if (!bool.TryParse(Value?.ToString(), out _))
				{
					return false;
				}
			}

			return base.ValidateFieldInternal(fields);
		}
	}

	/// <summary>
	/// Unlike the list field, Value holds the raw key, and lookup compares Value.ToString() to keys
	/// without ValueCast.
	/// </summary>
	public class WorkRequestFieldOptionGroup : WorkRequestField
	{
		public WorkRequestFieldOptionGroup(UiSetting us, object value = null, bool isEdit = false) : base(us, value, isEdit)
		{
			OptionCommand = new Command<UiSettingUniversalDataDto>((item) =>
			{
				ValueObject = item;
			});
			
			// Defaults to the first option when the current value resolves to none, so a present
			// list always yields a selection.
			if (ValueObject == null)
			{
				ValueObject = UiSetting.SelectionValues?.FirstOrDefault();
			}
		}

		public override int Type => WorkRequestFieldType.OptionGroup;

		public override string EditValuePreview => ValueObject?.Value;

		public override string SummaryValuePreview => ValueObject?.Value;

		public ICommand OptionCommand { get; }

		public UiSettingUniversalDataDto ValueObject
		{
			get
			{
				if (Value == null) return null;
				var v = Value.ToString();
				return UiSetting?.SelectionValues?.FirstOrDefault((p) => p.Key == v);
			}
			set
			{
				// This setter assigns Value only and raises no notifications of its own.
				Value = value?.Key;
			}
		}
	}

	public class WorkRequestFieldEntryInput : WorkRequestField
	{
		public WorkRequestFieldEntryInput(UiSetting us, object value = null, bool isEdit = false) : base(us, value, isEdit)
		{
		}

		public override int Type => WorkRequestFieldType.EntryInput;

		public Keyboard Keyboard
		{
			get
			{
				// Integer and decimal validations get the numeric keyboard; every other
				// validation, including longtext, gets the text keyboard.
				if (UiSetting.Validation == "integer") return Keyboard.Numeric;
				if (UiSetting.Validation == "decimal") return Keyboard.Numeric;
				if (UiSetting.Validation == "longtext") return Keyboard.Text;

				return Keyboard.Text;
			}
		}

		protected override bool ValidateFieldInternal(List<WorkRequestField> fields)
		{
			if (UiSetting.IsRequired)
			{
				// A required entry is valid only when UiSetting can cast Value to the configured
				// type.
				if (!UiSetting.CanCast(Value))
				{
					return false;
				}
			}

			return base.ValidateFieldInternal(fields);
		}
	}

	public class WorkRequestFieldLabel : WorkRequestField
	{
		/// <summary>
		/// Always passes false for isEdit to the base, whatever the caller supplies.
		/// </summary>
		public WorkRequestFieldLabel(UiSetting us, object value = null, bool isEdit = false) : base(us, value, false)
		{
		}

		public override int Type => WorkRequestFieldType.Label;

		public override string WatermarkText
		{
			get
			{
				// Shows the label as the watermark, or an empty string when there is no setting or
				// the label is blank.
				if (UiSetting == null) return string.Empty;
				if (UiSetting.Label.IsNullOrWhitespace()) return string.Empty;
				return UiSetting.Label;
			}
		}
	}

	/// <summary>
	/// Codes returned by each field class's Type property, one per field kind above.
	/// </summary>
	public class WorkRequestFieldType
	{
		public const int DatePicker = 1;
		public const int TimePicker = 2;
		public const int Switch = 3;
		public const int OptionGroup = 4;
		public const int EntryInput = 5;
		public const int Label = 6;
		public const int ListSelection = 7;
	}

	public class FieldStateToColorConverter : IValueConverter
	{
		public Xamarin.Forms.Color EnabledColor { get; set; }

		public Xamarin.Forms.Color ErrorColor { get; set; }

		public Xamarin.Forms.Color DisabledColor { get; set; }

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A null or non-FieldState value, and any state not listed, maps to DisabledColor.
			switch (value as FieldState?)
			{
				case null:
					return DisabledColor;
				case FieldState.Enabled:
					return EnabledColor;
				case FieldState.Disabled:
					return DisabledColor;
				case FieldState.Error:
					return ErrorColor;
			}

			return DisabledColor;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Throws, so the converter supports one-way bindings only.
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Outcome of a selection-value load: flags for missing network and for errors, alongside the
	/// loaded entries.
	/// </summary>
	public class LoadSelectionValuesResult
	{
		public bool NoNetwork { get; set; }

		public bool HasError { get; set; }

		public List<UiSettingUniversalDataDto> Values { get; set; }
	}
}
