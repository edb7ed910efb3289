/*
 * Wraps a switch, a text label and an icon label in one Xamarin.Forms control whose bindable
 * properties drive those children. Label copies its text into the label. IsValid turns the icon
 * the app's primary color when true and red when false. Switched is kept in step with the switch
 * both ways: a binding set up in the constructor pushes user toggles back into Switched, and
 * Switched's change callback sets the switch state.
 */
using RapidServiceRequest.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SwitchWithIcon : UIControlWithIcon
    {
        public static readonly BindableProperty IsValidProperty = BindableProperty.Create(
            nameof(IsValid), typeof(bool), typeof(SwitchWithIcon), true, BindingMode.OneWay, propertyChanged: IsValidPropertyChanged);

        public static readonly BindableProperty LabelProperty = BindableProperty.Create(
            nameof(Label), typeof(string), typeof(SwitchWithIcon), default(string), BindingMode.TwoWay, propertyChanged: LabelPropertyChanged);

        public static readonly BindableProperty SwitchedProperty = BindableProperty.Create(
            nameof(Switched), typeof(bool), typeof(SwitchWithIcon), false, BindingMode.TwoWay, propertyChanged: SwitchedPropertyChanged);

        /// <summary>
        /// Gives the base type access to the icon label defined in this control's XAML.
        /// </summary>
        protected override Label IconLabelControl => IconLabel;

        public SwitchWithIcon()
        {
            InitializeComponent();
            base.PropertyChanging += SwitchWithIcon_PropertyChanging;
            base.PropertyChanged += SwitchWithIcon_PropertyChanged;

            // Must come after InitializeComponent, which creates SwitchControl. Because the
            // binding is TwoWay with this control as its source, a user toggle writes into
            // Switched and from there to any two-way binding on SwitchedProperty.
            SwitchControl.SetBinding(Switch.IsToggledProperty,
                                     new Binding(nameof(Switched), BindingMode.TwoWay, source: this));
        }

        private void SwitchWithIcon_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {
        }

        private void SwitchWithIcon_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public bool Switched
        {
            get { return (bool)GetValue(SwitchedProperty); }
            set { SetValue(SwitchedProperty, value); }
        }

        private static void IsValidPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as SwitchWithIcon).IconLabel.TextColor = (bool)newValue ? Application.Current.GetAppPrimaryColor() : Color.Red;
        }

        private static void LabelPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as SwitchWithIcon).LabelControl.Text = (string)newValue;
        }

        /// <summary>
        /// When the change came from the switch itself, IsToggled already holds this value, so
        /// setting it again raises no further change.
        /// </summary>
        private static void SwitchedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as SwitchWithIcon).SwitchControl.IsToggled = (bool)newValue;
        }
    }
}
