/*
 * Code-behind for a XAML control that pairs an icon with a small tag: a frame holding a text
 * label. Each of the five bindable properties has a static change callback that copies the new
 * value straight onto the XAML element TagFrame or TagTextLabel. Nothing is kept apart from the
 * bindable values themselves. The icon label is handed to the base class through an override.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CountLabel : UIControlWithIcon
    {
        /// <summary>
        /// These properties are created without an explicit default, and a callback runs only when
        /// the value actually changes, so the XAML elements keep their markup settings until a
        /// differing value is set.
        /// </summary>
        public static readonly BindableProperty TagBackgroundColorProperty = BindableProperty.Create(nameof(TagBackgroundColor), typeof(Color), typeof(CountLabel), propertyChanged: TagBackgroundColorPropertyChanged);
        public static readonly BindableProperty TagBorderColorProperty = BindableProperty.Create(nameof(TagBorderColor), typeof(Color), typeof(CountLabel), propertyChanged: TagBorderColorPropertyChanged);
        public static readonly BindableProperty TagTextProperty = BindableProperty.Create(nameof(TagText), typeof(string), typeof(CountLabel), propertyChanged: TagTextPropertyChanged);
        public static readonly BindableProperty TagTextSizeProperty = BindableProperty.Create(nameof(TagTextSize), typeof(double), typeof(CountLabel), propertyChanged: TagTextSizePropertyChanged);
        public static readonly BindableProperty TagTextColorProperty = BindableProperty.Create(nameof(TagTextColor), typeof(Color), typeof(CountLabel), propertyChanged: TagTextColorPropertyChanged);

        /// <summary>
        /// Gives the base class the IconLabel element declared in the XAML.
        /// </summary>
        protected override Label IconLabelControl => IconLabel;

        public CountLabel()
        {
            // Builds the XAML tree and assigns TagFrame, TagTextLabel and IconLabel, which the
            // callbacks and the override dereference.
            InitializeComponent();
        }

        public Color TagBackgroundColor
        {
            get => (Color)GetValue(TagBackgroundColorProperty);
            set => SetValue(TagBackgroundColorProperty, value);
        }

        public Color TagBorderColor
        {
            get => (Color)GetValue(TagBorderColorProperty);
            set => SetValue(TagBorderColorProperty, value);
        }

        public string TagText
        {
            get => (string)GetValue(TagTextProperty);
            set => SetValue(TagTextProperty, value);
        }

        public double TagTextSize
        {
            get => (double)GetValue(TagTextSizeProperty);
            set => SetValue(TagTextSizeProperty, value);
        }

        public Color TagTextColor
        {
            get => (Color)GetValue(TagTextColorProperty);
            set => SetValue(TagTextColorProperty, value);
        }

        /// <summary>
        /// Background and border colors go to the frame, while text, text color and size go to the
        /// inner label.
        /// </summary>
        private static void TagBackgroundColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((CountLabel)bindable).TagFrame.BackgroundColor = (Color)newValue;
        }

        private static void TagBorderColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((CountLabel)bindable).TagFrame.BorderColor = (Color)newValue;
        }

        /// <summary>
        /// A null value is passed on unchanged to the label.
        /// </summary>
        private static void TagTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((CountLabel)bindable).TagTextLabel.Text = (string)newValue;
        }

        private static void TagTextColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((CountLabel)bindable).TagTextLabel.TextColor = (Color)newValue;
        }

        private static void TagTextSizePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The frame height scales with the font size: size 21 gives 21 * 20 / 14 = 30, and
            // size 7 gives 10.
            var Ctrl = (CountLabel)bindable;
            Ctrl.TagTextLabel.FontSize = (double)newValue;
            Ctrl.TagFrame.HeightRequest = (double)newValue * 20 / 14; // default fontsize 14 fits a frame height of 20, so scale the frame
        }
    }
}
