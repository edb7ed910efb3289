/*
 * A Xamarin.Forms tag control built from a frame, an icon label and a text label declared in XAML.
 * It exposes four bindable properties for the colours and the text. Each property-changed callback
 * copies the new value straight onto the matching XAML element. The values are not re-read later,
 * so an element shows a value only after that property has changed at least once.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TagLabel : UIControlWithIcon
    {
        /// <summary>
        /// Gives the base class the icon label from this control's XAML.
        /// </summary>
        protected override Label IconLabelControl => IconLabel;

        public TagLabel()
        {
            // Creates TagFrame, IconLabel and TagTextLabel, which every property-changed callback
            // below dereferences.
            InitializeComponent();
        }


        /// <summary>
        /// The callback runs only when the value changes, and it casts the bindable object to
        /// TagLabel.
        /// </summary>
        public static readonly BindableProperty TagBackgroundColorProperty = BindableProperty.Create("TagBackgroundColor", typeof(Color), typeof(TagLabel), null, BindingMode.OneWay, propertyChanged: TagBackgroundColorPropertyChanged);
        public Color TagBackgroundColor
        {
            get => (Color)GetValue(TagBackgroundColorProperty);
            set => SetValue(TagBackgroundColorProperty, value);
        }
        static void TagBackgroundColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {

            ((TagLabel)bindable).TagFrame.BackgroundColor = (Color)newValue;

        }


        public static readonly BindableProperty TagBorderColorProperty = BindableProperty.Create("TagBorderColor", typeof(Color), typeof(TagLabel), null, BindingMode.OneWay, propertyChanged: TagBorderColorPropertyChanged);
        public Color TagBorderColor
        {
            get => (Color)GetValue(TagBorderColorProperty);
            set => SetValue(TagBorderColorProperty, value);
        }
        static void TagBorderColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {

            ((TagLabel)bindable).TagFrame.BorderColor = (Color)newValue;

        }

        public static readonly BindableProperty TagTextColorProperty = BindableProperty.Create("TagTextColor", typeof(Color), typeof(TagLabel), null, BindingMode.OneWay, propertyChanged: TagTextColorPropertyChanged);
        public Color TagTextColor
        {
            get => (Color)GetValue(TagTextColorProperty);
            set => SetValue(TagTextColorProperty, value);
        }
        static void TagTextColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (TagLabel)bindable;

            // One colour drives both labels, so the icon and the text always share a text colour.
            control.IconLabel.TextColor = (Color)newValue;
            control.TagTextLabel.TextColor = (Color)newValue;
        }



        public static readonly BindableProperty TagTextProperty = BindableProperty.Create("TagText", typeof(string), typeof(TagLabel), default(string), BindingMode.OneWay, propertyChanged: TagTextPropertyChanged);
        public string TagText
        {
            get => (string)GetValue(TagTextProperty);
            set => SetValue(TagTextProperty, value);
        }
        /// <summary>
        /// Whatever string arrives, including null, is passed to the label as it is.
        /// </summary>
        static void TagTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {

            ((TagLabel)bindable).TagTextLabel.Text = (string)newValue;

        }
    }
}
