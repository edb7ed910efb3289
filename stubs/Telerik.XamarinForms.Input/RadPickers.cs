// Stands in for Telerik's RadPickerBase, RadMultiSpinnerPickerBase, RadDatePicker, RadTimePicker and
// PickerPopupSelectorSettings: a nullable date or time shown in a label (DisplayStringFormat and
// DisplayLabelStyle, or Placeholder and PlaceholderLabelStyle while empty), picked with the Xamarin.Forms
// DatePicker or TimePicker laid transparently over the label, which takes the taps and opens the
// platform's picker. Closing that picker on an empty field takes the date or time it shows.
using System;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Input
{
    public abstract class RadPickerBase : ContentView
    {
        public static readonly BindableProperty DisplayLabelStyleProperty =
            BindableProperty.Create(nameof(DisplayLabelStyle), typeof(Style), typeof(RadPickerBase), propertyChanged: OnDisplayChanged);

        public static readonly BindableProperty DisplayStringFormatProperty =
            BindableProperty.Create(nameof(DisplayStringFormat), typeof(string), typeof(RadPickerBase), propertyChanged: OnDisplayChanged);

        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(RadPickerBase), propertyChanged: OnDisplayChanged);

        public static readonly BindableProperty PlaceholderLabelStyleProperty =
            BindableProperty.Create(nameof(PlaceholderLabelStyle), typeof(Style), typeof(RadPickerBase), propertyChanged: OnDisplayChanged);

        public static readonly BindableProperty SelectorSettingsProperty =
            BindableProperty.Create(nameof(SelectorSettings), typeof(PickerPopupSelectorSettings), typeof(RadPickerBase),
                propertyChanged: (b, o, n) => ((RadPickerBase)b).OnBindingContextChanged());

        readonly Label display = new Label { InputTransparent = true, VerticalOptions = LayoutOptions.Center };

        protected RadPickerBase(View picker)
        {
            picker.Opacity = 0;
            picker.SetBinding(IsEnabledProperty, new Binding(nameof(IsEnabled), source: this));
            Content = new Grid { Children = { display, picker } };
        }

        public Style DisplayLabelStyle
        {
            get => (Style)GetValue(DisplayLabelStyleProperty);
            set => SetValue(DisplayLabelStyleProperty, value);
        }

        public string DisplayStringFormat
        {
            get => (string)GetValue(DisplayStringFormatProperty);
            set => SetValue(DisplayStringFormatProperty, value);
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public Style PlaceholderLabelStyle
        {
            get => (Style)GetValue(PlaceholderLabelStyleProperty);
            set => SetValue(PlaceholderLabelStyleProperty, value);
        }

        public PickerPopupSelectorSettings SelectorSettings
        {
            get => (PickerPopupSelectorSettings)GetValue(SelectorSettingsProperty);
            set => SetValue(SelectorSettingsProperty, value);
        }

        /// <summary>The value formatted with <paramref name="format"/>, or null while there is none.</summary>
        protected abstract string FormatValue(string format);

        protected static void OnDisplayChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var picker = (RadPickerBase)bindable;
            var text = picker.FormatValue(picker.DisplayStringFormat);
            picker.display.Style = text == null ? picker.PlaceholderLabelStyle : picker.DisplayLabelStyle;
            picker.display.Text = text ?? picker.Placeholder;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (SelectorSettings != null)
                SetInheritedBindingContext(SelectorSettings, BindingContext);
        }
    }

    public abstract class RadMultiSpinnerPickerBase : RadPickerBase
    {
        public static readonly BindableProperty SpinnerFormatProperty =
            BindableProperty.Create(nameof(SpinnerFormat), typeof(string), typeof(RadMultiSpinnerPickerBase));

        public static readonly BindableProperty AreSpinnerHeadersVisibleProperty =
            BindableProperty.Create(nameof(AreSpinnerHeadersVisible), typeof(bool), typeof(RadMultiSpinnerPickerBase), false);

        protected RadMultiSpinnerPickerBase(View picker) : base(picker)
        {
        }

        /// <summary>The format of the picker's own (platform) field.</summary>
        public string SpinnerFormat
        {
            get => (string)GetValue(SpinnerFormatProperty);
            set => SetValue(SpinnerFormatProperty, value);
        }

        /// <summary>The platform's picker has no spinner headers; kept for a renderer.</summary>
        public bool AreSpinnerHeadersVisible
        {
            get => (bool)GetValue(AreSpinnerHeadersVisibleProperty);
            set => SetValue(AreSpinnerHeadersVisibleProperty, value);
        }
    }

    public class RadDatePicker : RadMultiSpinnerPickerBase
    {
        public static readonly BindableProperty DateProperty =
            BindableProperty.Create(nameof(Date), typeof(DateTime?), typeof(RadDatePicker), null, BindingMode.TwoWay,
                propertyChanged: OnDateChanged);

        readonly DatePicker picker;

        public RadDatePicker() : this(new DatePicker())
        {
        }

        RadDatePicker(DatePicker picker) : base(picker)
        {
            this.picker = picker;
            // SpinnerFormat only sets the format of the hidden Forms picker, whereas the library
            // lays out its spinner columns by it.
            picker.SetBinding(DatePicker.FormatProperty, new Binding(nameof(SpinnerFormat), source: this));
            picker.DateSelected += (s, e) => Date = e.NewDate;
            picker.Unfocused += (s, e) =>
            {
                if (Date == null)
                    Date = picker.Date;
            };
        }

        public DateTime? Date
        {
            get => (DateTime?)GetValue(DateProperty);
            set => SetValue(DateProperty, value);
        }

        protected override string FormatValue(string format) => Date?.ToString(format);

        static void OnDateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var datePicker = (RadDatePicker)bindable;
            if (newValue is DateTime date)
                datePicker.picker.Date = date;
            OnDisplayChanged(bindable, oldValue, newValue);
        }
    }

    public class RadTimePicker : RadMultiSpinnerPickerBase
    {
        public static readonly BindableProperty TimeProperty =
            BindableProperty.Create(nameof(Time), typeof(TimeSpan?), typeof(RadTimePicker), null, BindingMode.TwoWay,
                propertyChanged: OnTimeChanged);

        readonly TimePicker picker;

        public RadTimePicker() : this(new TimePicker())
        {
        }

        RadTimePicker(TimePicker picker) : base(picker)
        {
            this.picker = picker;
            picker.SetBinding(TimePicker.FormatProperty, new Binding(nameof(SpinnerFormat), source: this));
            picker.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
                    Time = picker.Time;
            };
            picker.Unfocused += (s, e) =>
            {
                if (Time == null)
                    Time = picker.Time;
            };
        }

        public TimeSpan? Time
        {
            get => (TimeSpan?)GetValue(TimeProperty);
            set => SetValue(TimeProperty, value);
        }

        // A time of day is formatted as one ("t" is the short time pattern).
        protected override string FormatValue(string format) => Time.HasValue ? DateTime.MinValue.Add(Time.Value).ToString(format) : null;

        static void OnTimeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var timePicker = (RadTimePicker)bindable;
            if (newValue is TimeSpan time)
                timePicker.picker.Time = time;
            OnDisplayChanged(bindable, oldValue, newValue);
        }
    }

    /// <summary>Settings of the picker's popup; it takes the picker's BindingContext.</summary>
    public class PickerPopupSelectorSettings : BindableObject
    {
        public static readonly BindableProperty HeaderLabelTextProperty =
            BindableProperty.Create(nameof(HeaderLabelText), typeof(string), typeof(PickerPopupSelectorSettings));

        /// <summary>The popup's title; the platform's date and time pickers show none.</summary>
        public string HeaderLabelText
        {
            get => (string)GetValue(HeaderLabelTextProperty);
            set => SetValue(HeaderLabelTextProperty, value);
        }
    }
}
