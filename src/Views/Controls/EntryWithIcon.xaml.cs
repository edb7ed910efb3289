/*
 * Wraps a text entry with an optional prefix field, a caption label, clear and empty-selection
 * buttons and validity styling, and exposes them as bindable properties. Most property change
 * callbacks push the new value into the matching inner control declared in XAML. EntryText and
 * PrefixText reach the inner entries through bindings set up in the constructor instead. Focus and
 * text events from the inner Entry are re-raised as this control's own events, and each text
 * change recomputes which buttons and label are visible. Dispose detaches the three handlers the
 * constructor attached.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RapidServiceRequest.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.Controls {
    public partial class EntryWithIcon : UIControlWithIcon, IDisposable {
        /// <summary>
        /// Hands the base class the IconLabel element from the XAML as its icon label.
        /// </summary>
        protected override Label IconLabelControl => IconLabel;
        
        public delegate void FocusChangedEventHandler(object sender, FocusEventArgs e);
        public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);
        public delegate void EmptySelectionEvent(object sender, EventArgs e);
        public delegate void ClearedEvent(object sender, EventArgs e);

        public event FocusChangedEventHandler FocusChanged;
        public event TextChangedEventHandler TextChanged;
        public event EmptySelectionEvent EmptySelection;
        public event ClearedEvent Cleared;

        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(EntryWithIcon), false, BindingMode.OneWay, propertyChanged: IsPasswordPropertyChanged);
        /// <summary>
        /// Defaults to true, and Xamarin.Forms does not run change callbacks for a default value.
        /// The border and error label therefore keep their XAML state until a false value arrives.
        /// </summary>
        public static readonly BindableProperty IsValidProperty = BindableProperty.Create(nameof(IsValid), typeof(bool), typeof(EntryWithIcon), true, BindingMode.OneWay, propertyChanged: IsValidPropertyChanged);
        public static readonly BindableProperty EntryKeyboardProperty = BindableProperty.Create(nameof(EntryKeyboard), typeof(Keyboard), typeof(EntryWithIcon), null, BindingMode.OneWay, propertyChanged: EntryKeyboardPropertyChanged);
        /// <summary>
        /// Has no change callback, because the inner entry's Text is bound to it in the
        /// constructor.
        /// </summary>
        public static readonly BindableProperty EntryTextProperty = BindableProperty.Create(nameof(EntryText), typeof(string), typeof(EntryWithIcon), null, BindingMode.TwoWay);
        public static readonly BindableProperty EntryWatermarkTextProperty = BindableProperty.Create(nameof(EntryWatermarkText), typeof(string), typeof(EntryWithIcon), null, BindingMode.OneWay, propertyChanged: EntryWatermarkTextPropertyChanged);
        public static readonly BindableProperty IsPrefixShownProperty = BindableProperty.Create(nameof(IsPrefixShown), typeof(bool), typeof(EntryWithIcon), null, BindingMode.OneWay, propertyChanged: IsPrefixShownPropertyChanged);
        public static readonly BindableProperty PrefixTextProperty = BindableProperty.Create(nameof(PrefixText), typeof(string), typeof(EntryWithIcon), null, BindingMode.TwoWay, propertyChanged: PrefixTextPropertyChanged);
        public static readonly BindableProperty IsClearButtonEnabledProperty = BindableProperty.Create(nameof(IsClearButtonEnabled), typeof(bool), typeof(EntryWithIcon), false, BindingMode.OneWay, propertyChanged: IsClearButtonEnabledPropertyChanged);
        public static readonly BindableProperty IsEmptySelectionEnabledProperty = BindableProperty.Create(nameof(IsEmptySelectionEnabled), typeof(bool), typeof(EntryWithIcon), false, BindingMode.OneWay, propertyChanged: IsEmptySelectionEnabledPropertyChanged);
        public static readonly BindableProperty EntryLabelProperty = BindableProperty.Create(nameof(EntryLabel), typeof(string), typeof(EntryWithIcon), null, BindingMode.OneWay, propertyChanged: EntryLabelPropertyChanged);

        public EntryWithIcon() {
            InitializeComponent();
            
            // The binding source is this control rather than its BindingContext. A page binding on
            // EntryText therefore reaches the inner entry without this control's BindingContext
            // being set.
            Entry.SetBinding(Telerik.XamarinForms.Input.RadEntry.TextProperty, new Binding("EntryText", BindingMode.Default, null, null, null, this));
            Prefix.SetBinding(Telerik.XamarinForms.Input.RadEntry.TextProperty, new Binding("PrefixText", BindingMode.Default, null, null, null, this));
            // Focus gain and loss share one handler, so subscribers tell them apart by
            // FocusEventArgs.IsFocused.
            Entry.Focused += OnFocusChanged;
            Entry.Unfocused += OnFocusChanged;
            Entry.TextChanged += OnTextChanged;
        }

        private void OnFocusChanged(object sender, FocusEventArgs args) {
            FocusChanged?.Invoke(this, args);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs args) {
            // The clear button appears only when it is enabled and the new text has non-whitespace
            // content. For example, text "  " hides it while text "a" shows it.
            ClearButton.IsVisible = IsClearButtonEnabled && !args.NewTextValue.IsNullOrWhitespace();
            // The empty-selection button is shown only while the clear button is hidden, so the
            // two never appear together. This is the same rule as
            // ShowEmptySelectionButtonIfNeeded.
            EmptySelectionButton.IsVisible = !ClearButton.IsVisible && IsEmptySelectionEnabled;
            // The label's visibility depends on the entry text, so it is refreshed on every
            // change.
            ToggleLabelVisibility();

            // The event is forwarded after the buttons and label are updated, so handlers see the
            // control's new visual state.
            TextChanged?.Invoke(this, args);
        }

        public bool IsPassword {
            get => (bool) GetValue(IsPasswordProperty);
            set => SetValue(IsPasswordProperty, value);
        }
        
        public bool IsValid {
            get => (bool) GetValue(IsValidProperty);
            set => SetValue(IsValidProperty, value);
        }
        
        public Keyboard EntryKeyboard {
            get => (Keyboard) GetValue(EntryKeyboardProperty);
            set => SetValue(EntryKeyboardProperty, value);
        }
        
        public string EntryText {
            get => (string) GetValue(EntryTextProperty);
            set => SetValue(EntryTextProperty, value);
        }
        
        public string EntryWatermarkText {
            get => (string) GetValue(EntryWatermarkTextProperty);
            set => SetValue(EntryWatermarkTextProperty, value);
        }

        public bool IsPrefixShown {
            get => (bool) GetValue(IsPrefixShownProperty);
            set => SetValue(IsPrefixShownProperty, value);
        }
        
        public string PrefixText {
            get => (string) GetValue(PrefixTextProperty);
            set => SetValue(PrefixTextProperty, value);
        }
        
        public bool IsClearButtonEnabled {
            get => (bool) GetValue(IsClearButtonEnabledProperty);
            set => SetValue(IsClearButtonEnabledProperty, value);
        }
        
        public bool IsEmptySelectionEnabled {
            get => (bool) GetValue(IsEmptySelectionEnabledProperty);
            set => SetValue(IsEmptySelectionEnabledProperty, value);
        }

        public string EntryLabel {
            get => (string) GetValue(EntryLabelProperty);
            set => SetValue(EntryLabelProperty, value);
        }

        private static void IsPasswordPropertyChanged(BindableObject bindable, object oldValue, object newValue) {
            var control = (EntryWithIcon) bindable;

            // Password mode forces the default keyboard, whatever EntryKeyboard is set to.
            if ((bool) newValue) {
                control.Entry.IsPassword = true;
                control.Entry.Keyboard = Keyboard.Default;
            } else {
                control.Entry.IsPassword = false;
                // Leaving password mode restores the EntryKeyboard value, so the chosen keyboard
                // is not lost while masking is on.
                control.Entry.Keyboard = control.EntryKeyboard;
            }
        }

        private static void IsValidPropertyChanged(BindableObject bindable, object oldValue, object newValue) {
            var control = (EntryWithIcon) bindable;
            var isValid = (bool) newValue;

            // A valid state uses the app's primary color from the extension method, and an invalid
            // state uses red. The error label shows only when the value is invalid.
            control.Container.BorderColor = isValid ? Application.Current.GetAppPrimaryColor() : Color.Red;
            control.ErrorLabel.IsVisible = !isValid;
        }

        private static void EntryKeyboardPropertyChanged(BindableObject bindable, object oldValue, object newValue) {
            var control = (EntryWithIcon) bindable;
            control.Entry.Keyboard = (Keyboard) newValue;
        }

        private static void EntryWatermarkTextPropertyChanged(BindableObject bindable, object oldValue, object newValue) {
            var control = (EntryWithIcon) bindable;
            control.Entry.WatermarkText = (string) newValue;
        }

        private static void IsPrefixShownPropertyChanged(BindableObject bindable, object oldValue, object newValue) {
            var control = (EntryWithIcon) bindable;
            // The prefix field and its separator are always shown or hidden together.
            control.Prefix.IsVisible = (bool) newValue;
            control.PrefixSeparator.IsVisible = (bool) newValue;
        }

        private static void PrefixTextPropertyChanged(BindableObject bindable, object oldValue, object newValue) {
            var control = (EntryWithIcon) bindable;
            control.PrefixText = (string) newValue;
        }

        private static void IsClearButtonEnabledPropertyChanged(BindableObject bindable, object oldValue, object newValue) {
            var control = (EntryWithIcon) bindable;
            var isEnabled = (bool) newValue;
            // Applies the same rule as OnTextChanged, but reads the bound EntryText, since no
            // text-change arguments are available here.
            control.ClearButton.IsVisible = isEnabled && !control.EntryText.IsNullOrWhitespace();
        }

        private static void IsEmptySelectionEnabledPropertyChanged(BindableObject bindable, object oldValue, object newValue) {
            var control = (EntryWithIcon) bindable;
            // Enabling this only shows the button if the clear button is currently hidden.
            control.ShowEmptySelectionButtonIfNeeded();
        }

        private static void EntryLabelPropertyChanged(BindableObject bindable, object oldValue, object newValue) {
            var control = (EntryWithIcon) bindable;
            // Uses `as string`, so a null value clears the label text; the visibility check then
            // hides the label.
            control.Label.Text = newValue as string;
            control.ToggleLabelVisibility();
        }

        /// <summary>
        /// Lets callers move keyboard focus into the inner entry without reaching into the XAML
        /// elements.
        /// </summary>
        public void FocusEntry() {
            Entry.Focus();
        }

        /// <summary>
        /// Only the handlers attached in the constructor are removed. After this, the inner entry's
        /// focus and text events are no longer forwarded.
        /// </summary>
        public void Dispose() {
            Entry.Focused -= OnFocusChanged;
            Entry.Unfocused -= OnFocusChanged;
            Entry.TextChanged -= OnTextChanged;
        }

        private void ClearButton_Clicked(object sender, EventArgs e) {
            // Clears through the inner entry rather than through EntryText.
            Entry.Text = string.Empty;
            // Focus returns to the entry so the user can type again right after clearing. Cleared
            // fires last, once the text is empty.
            Entry.Focus();
            Cleared?.Invoke(this, new EventArgs());
        }

        private void EmptySelectionButton_Clicked(object sender, EventArgs e) {
            // Only raises the event; the control changes no text or visibility on its own here.
            EmptySelection?.Invoke(this, new EventArgs());
        }

        private void ShowEmptySelectionButtonIfNeeded() {
            EmptySelectionButton.IsVisible = !ClearButton.IsVisible && IsEmptySelectionEnabled;
        }

        private void ToggleLabelVisibility() {
            // The label shows only when both the entry text and the label text have non-whitespace
            // content. For example, a label "Name" stays hidden while the entry is empty and
            // appears once "J" is typed.
            Label.IsVisible = !Entry.Text.IsNullOrWhitespace() && !Label.Text.IsNullOrWhitespace();
        }
    }
}
