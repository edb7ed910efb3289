/*
 * A Xamarin.Forms control that draws an icon glyph inside a circle, with an optional text label
 * and up to two small sub-icons pinned to corners of the circle. Each bindable property has a
 * static changed-callback that writes the new value straight onto a named child element from the
 * XAML, so the child elements hold the visible state. IconSize drives the circle geometry and also
 * resets both sub-icon font sizes and paddings, so the order in which properties are set matters.
 * The constructor subscribes to the instance's own PropertyChanged so that IconColor from the base
 * class also colours the text label. Dispose removes that subscription.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.Controls
{
    public partial class IconInCircle : UIControlWithIcon, IDisposable
    {
        /// <summary>
        /// Blank or whitespace text hides the label rather than showing empty space. Xamarin.Forms
        /// runs propertyChanged only when the value actually changes, so until TextLabel is
        /// assigned the label keeps whatever the markup gives it.
        /// </summary>
        public static readonly BindableProperty TextLabelProperty = BindableProperty.Create("TextLabel", typeof(string), typeof(IconInCircle), default(string), propertyChanged: TextLabelPropertyChanged);
        
        public static readonly BindableProperty CircleBackgroundColorProperty = BindableProperty.Create("CircleBackgroundColor", typeof(Xamarin.Forms.Color), typeof(IconInCircle), propertyChanged: CircleBackgroundColorPropertyChanged);
        
        public static readonly BindableProperty CircleBorderColorProperty = BindableProperty.Create("CircleBorderColor", typeof(Xamarin.Forms.Color), typeof(IconInCircle), propertyChanged: CircleBorderColorPropertyChanged);
        
        /// <summary>
        /// IconSize is the one size that drives the layout: circle diameter, corner radius, border
        /// thickness, main glyph size and a default size for both sub-icons.
        /// </summary>
        public static readonly BindableProperty IconSizeProperty = BindableProperty.Create("IconSize", typeof(double), typeof(IconInCircle), propertyChanged: IconSizePropertyChanged);
        
        public static readonly BindableProperty SubIconColorProperty = BindableProperty.Create("SubIconColor", typeof(Xamarin.Forms.Color), typeof(IconInCircle), propertyChanged: SubIconColorPropertyChanged);
        
        public static readonly BindableProperty SubIconTextProperty = BindableProperty.Create("SubIconText", typeof(string), typeof(IconInCircle), propertyChanged: SubIconTextPropertyChanged);
        
        public static readonly BindableProperty SubIconLocationProperty = BindableProperty.Create("SubIconLocation", typeof(IconInCircle.Location), typeof(IconInCircle), propertyChanged: SubIconLocationPropertyChanged);
        
        public static readonly BindableProperty SubIconSizeProperty = BindableProperty.Create("SubIconSize", typeof(double), typeof(IconInCircle), propertyChanged: SubIconSizePropertyChanged);
        
        public static readonly BindableProperty SubIconPaddingProperty = BindableProperty.Create("SubIconPadding", typeof(Xamarin.Forms.Point), typeof(IconInCircle), propertyChanged: SubIconPaddingPropertyChanged);
        
        public static readonly BindableProperty SubIconColor2Property = BindableProperty.Create("SubIconColor2", typeof(Xamarin.Forms.Color), typeof(IconInCircle), propertyChanged: SubIconColor2PropertyChanged);
        
        public static readonly BindableProperty SubIconText2Property = BindableProperty.Create("SubIconText2", typeof(string), typeof(IconInCircle), propertyChanged: SubIconText2PropertyChanged);
        
        public static readonly BindableProperty SubIconLocation2Property = BindableProperty.Create("SubIconLocation2", typeof(IconInCircle.Location), typeof(IconInCircle), propertyChanged: SubIconLocation2PropertyChanged);
        
        public static readonly BindableProperty SubIconSize2Property = BindableProperty.Create("SubIconSize2", typeof(double), typeof(IconInCircle), propertyChanged: SubIconSize2PropertyChanged);
        
        public static readonly BindableProperty SubIconPadding2Property = BindableProperty.Create("SubIconPadding2", typeof(Xamarin.Forms.Point), typeof(IconInCircle), propertyChanged: SubIconPadding2PropertyChanged);
        
        /// <summary>
        /// The default is Vertical, but the callback runs only on a change, so the Vertical margin
        /// and centering in OrientationPropertyChanged are applied only once Orientation is set.
        /// </summary>
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create("Orientation", typeof(Xamarin.Forms.StackOrientation), typeof(IconInCircle), Xamarin.Forms.StackOrientation.Vertical, propertyChanged: OrientationPropertyChanged);
        
        /// <summary>
        /// ShowLabel and TextLabel both write TextLabelControl.IsVisible, and the later write wins.
        /// For example, setting ShowLabel to false and then TextLabel to "Hi" leaves the label
        /// visible.
        /// </summary>
        public static readonly BindableProperty ShowLabelProperty = BindableProperty.Create("ShowLabel", typeof(bool), typeof(IconInCircle), true, propertyChanged: ShowLabelPropertyChanged);

        /// <summary>
        /// Names the corner of the circle a sub-icon sits in. GetPaddingForLocation and the two
        /// alignment helpers turn each value into padding and text alignment.
        /// </summary>
        public enum Location
        {
            TopLeft = 0,
            TopRight = 1,
            BottomLeft = 2,
            BottomRight = 3,
        }

        /// <summary>
        /// Hands the XAML-named IconLabel to the base class, which uses this abstract accessor for
        /// the icon glyph.
        /// </summary>
        protected override Label IconLabelControl => IconLabel;

        public IconInCircle()
        {
            // This must run before anything else, because every property callback dereferences
            // named children that InitializeComponent creates.
            InitializeComponent();

            // Event handlers
            PropertyChanged += Control_PropertyChanged;
        }

        // Properties
        public String TextLabel
        {
            get
            {
                return (String)GetValue(TextLabelProperty);
            }
            set
            {
                SetValue(TextLabelProperty, value);
            }
        }

        public Xamarin.Forms.Color CircleBackgroundColor
        {
            get
            {
                return (Xamarin.Forms.Color)GetValue(CircleBackgroundColorProperty);
            }
            set
            {
                SetValue(CircleBackgroundColorProperty, value);
            }
        }

        public Xamarin.Forms.Color CircleBorderColor
        {
            get
            {
                return (Xamarin.Forms.Color)GetValue(CircleBorderColorProperty);
            }
            set
            {
                SetValue(CircleBorderColorProperty, value);
            }
        }

        public Double IconSize
        {
            get
            {
                return (Double)GetValue(IconSizeProperty);
            }
            set
            {
                SetValue(IconSizeProperty, value);
            }
        }

        public String SubIconText
        {
            get
            {
                return (String)GetValue(SubIconTextProperty);
            }
            set
            {
                SetValue(SubIconTextProperty, value);
            }
        }

        public Xamarin.Forms.Color SubIconColor
        {
            get
            {
                return (Xamarin.Forms.Color)GetValue(SubIconColorProperty);
            }
            set
            {
                SetValue(SubIconColorProperty, value);
            }
        }

        public IconInCircle.Location SubIconLocation
        {
            get
            {
                return (IconInCircle.Location)GetValue(SubIconLocationProperty);
            }
            set
            {
                SetValue(SubIconLocationProperty, value);
            }
        }

        public Double SubIconSize
        {
            get
            {
                return (Double)GetValue(SubIconSizeProperty);
            }
            set
            {
                SetValue(SubIconSizeProperty, value);
            }
        }

        /// <summary>
        /// X is the inset from the left or right edge and Y the inset from the top or bottom edge.
        /// GetPaddingForLocation decides which edges receive them.
        /// </summary>
        public Xamarin.Forms.Point SubIconPadding
        {
            get
            {
                return (Point)GetValue(SubIconPaddingProperty);
            }
            set
            {
                SetValue(SubIconPaddingProperty, value);
            }
        }

        public String SubIconText2
        {
            get
            {
                return (String)GetValue(SubIconText2Property);
            }
            set
            {
                SetValue(SubIconText2Property, value);
            }
        }

        public Xamarin.Forms.Color SubIconColor2
        {
            get
            {
                return (Xamarin.Forms.Color)GetValue(SubIconColor2Property);
            }
            set
            {
                SetValue(SubIconColor2Property, value);
            }
        }

        public IconInCircle.Location SubIconLocation2
        {
            get
            {
                return (IconInCircle.Location)GetValue(SubIconLocation2Property);
            }
            set
            {
                SetValue(SubIconLocation2Property, value);
            }
        }

        public Double SubIconSize2
        {
            get
            {
                return (Double)GetValue(SubIconSize2Property);
            }
            set
            {
                SetValue(SubIconSize2Property, value);
            }
        }

        public Xamarin.Forms.Point SubIconPadding2
        {
            get
            {
                return (Point)GetValue(SubIconPadding2Property);
            }
            set
            {
                SetValue(SubIconPadding2Property, value);
            }
        }

        public Xamarin.Forms.StackOrientation Orientation
        {
            get
            {
                return (StackOrientation)GetValue(OrientationProperty);
            }
            set
            {
                SetValue(OrientationProperty, value);
            }
        }

        public bool ShowLabel
        {
            get
            {
                return (bool)GetValue(ShowLabelProperty);
            }
            set
            {
                SetValue(ShowLabelProperty, value);
            }
        }

        // Handlers
        private static void TextLabelPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            IconInCircle iconInCircle = (IconInCircle)bindable;
            String text = newValue as String;
            // The null test is also covered by IsNullOrWhiteSpace. When the label is hidden, its
            // previous Text is left in place, not cleared.
            if (text != null && !String.IsNullOrWhiteSpace(text))
            {
                iconInCircle.TextLabelControl.Text = text;
                iconInCircle.TextLabelControl.IsVisible = true;
            }
            else
            {
                iconInCircle.TextLabelControl.IsVisible = false;
            }
        }

        private static void CircleBackgroundColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            IconInCircle iconInCircle = (IconInCircle)bindable;
            iconInCircle.Circle.BackgroundColor = (Xamarin.Forms.Color)newValue;
        }

        private static void CircleBorderColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            IconInCircle iconInCircle = (IconInCircle)bindable;
            iconInCircle.Circle.BorderColor = (Xamarin.Forms.Color)newValue;
        }

        private static void IconSizePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            IconInCircle iconInCircle = (IconInCircle)bindable;
            double iconSize = (double)newValue;
            // With a corner radius equal to iconSize on a box 2 × iconSize wide and tall, the
            // frame renders as a full circle.
            iconInCircle.Circle.CornerRadius = iconSize;
            iconInCircle.IconLabel.FontSize = iconSize;
            // Sub-icons default to half the main glyph size. This overwrites any earlier
            // SubIconSize or SubIconSize2, so an explicit sub-icon size only sticks if it is set
            // after IconSize.
            iconInCircle.CircleSubIcon.FontSize = iconSize / 2;
            // Padding is recomputed from the currently stored padding and location, so it stays
            // consistent with the new size.
            iconInCircle.CircleSubIcon.Padding = GetPaddingForLocation(iconInCircle.SubIconPadding, iconInCircle.SubIconLocation);
            iconInCircle.CircleSubIcon2.FontSize = iconSize / 2;
            iconInCircle.CircleSubIcon2.Padding = GetPaddingForLocation(iconInCircle.SubIconPadding2, iconInCircle.SubIconLocation2);
            // Worked example for iconSize 20: the column is 40 wide, the circle is 40 by 40 with
            // radius 20 and border 20/15 ≈ 1.33, the glyph is 20, both sub-icons are 10, and the
            // icon grid is 45 wide by 40 tall.
            iconInCircle.CircleColumn.Width = iconSize * 2;
            iconInCircle.Circle.HeightRequest = iconSize * 2;
            iconInCircle.Circle.WidthRequest = iconSize * 2;
            iconInCircle.Circle.BorderThickness = iconSize / 15;
            iconInCircle.CircleIconGrid.WidthRequest = (iconSize * 2) + 5;
            iconInCircle.CircleIconGrid.HeightRequest = iconSize * 2;
        }

        private static void SubIconTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            IconInCircle iconInCircle = (IconInCircle)bindable;
            // The text is assigned as given. A null or empty value just leaves the sub-icon
            // showing nothing, without changing its visibility.
            iconInCircle.CircleSubIcon.Text = (string)newValue;
        }

        private static void SubIconColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            IconInCircle iconInCircle = (IconInCircle)bindable;
            iconInCircle.CircleSubIcon.TextColor = (Xamarin.Forms.Color)newValue;
        }

        private static void SubIconLocationPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            IconInCircle iconInCircle = (IconInCircle)bindable;
            // The location and the stored SubIconPadding together determine both the inset and the
            // alignment. The new value is taken from newValue because the callback receives it
            // directly.
            iconInCircle.CircleSubIcon.Padding = GetPaddingForLocation(iconInCircle.SubIconPadding, (IconInCircle.Location)newValue);
            iconInCircle.CircleSubIcon.HorizontalTextAlignment = GetHorizontalAlignmentForLocation((IconInCircle.Location)newValue);
            iconInCircle.CircleSubIcon.VerticalTextAlignment = GetVerticalAlignmentForLocation((IconInCircle.Location)newValue);
        }

        private static void SubIconSizePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            IconInCircle iconInCircle = (IconInCircle)bindable;
            // This overrides the half-size default from IconSizePropertyChanged, but a later
            // IconSize change resets it.
            iconInCircle.CircleSubIcon.FontSize = (double)newValue;
        }

        private static void SubIconPaddingPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            IconInCircle iconInCircle = (IconInCircle)bindable;
            // Padding is re-expressed for the current SubIconLocation, so changing padding never
            // moves the sub-icon to another corner.
            iconInCircle.CircleSubIcon.Padding = GetPaddingForLocation((Point)newValue, iconInCircle.SubIconLocation);
        }

        private static void SubIconText2PropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            IconInCircle iconInCircle = (IconInCircle)bindable;
            // This is the same flow as for the first sub-icon, but it targets CircleSubIcon2 and
            // the properties ending in 2, so the two sub-icons never share state.
            iconInCircle.CircleSubIcon2.Text = (string)newValue;
        }

        private static void SubIconColor2PropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            IconInCircle iconInCircle = (IconInCircle)bindable;
            iconInCircle.CircleSubIcon2.TextColor = (Xamarin.Forms.Color)newValue;
        }

        private static void SubIconLocation2PropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            IconInCircle iconInCircle = (IconInCircle)bindable;
            // The same combination as for the first sub-icon, read from SubIconPadding2 and the
            // new second location.
            iconInCircle.CircleSubIcon2.Padding = GetPaddingForLocation(iconInCircle.SubIconPadding2, (IconInCircle.Location)newValue);
            iconInCircle.CircleSubIcon2.HorizontalTextAlignment = GetHorizontalAlignmentForLocation((IconInCircle.Location)newValue);
            iconInCircle.CircleSubIcon2.VerticalTextAlignment = GetVerticalAlignmentForLocation((IconInCircle.Location)newValue);
        }

        private static void SubIconSize2PropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            IconInCircle iconInCircle = (IconInCircle)bindable;
            // Like SubIconSize, this is overwritten by the next IconSize change.
            iconInCircle.CircleSubIcon2.FontSize = (double)newValue;
        }

        private static void SubIconPadding2PropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            IconInCircle iconInCircle = (IconInCircle)bindable;
            // This uses the stored SubIconLocation2, not the first sub-icon's location.
            iconInCircle.CircleSubIcon2.Padding = GetPaddingForLocation((Point)newValue, iconInCircle.SubIconLocation2);
        }

        private static void OrientationPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            IconInCircle iconInCircle = (IconInCircle)bindable;
            StackOrientation orientation = (StackOrientation)newValue;
            // The stack orientation decides whether the label sits beside or below the circle. The
            // label's own options below are tuned per orientation.
            iconInCircle.MainStack.Orientation = orientation;
            if (orientation == StackOrientation.Vertical)
            {
                // The Vertical branch centres the label with a 4-unit left margin. The other
                // branch aligns it to the start with no margin.
                iconInCircle.TextLabelControl.VerticalOptions = LayoutOptions.Center;
                iconInCircle.TextLabelControl.Margin = new Thickness(4, 0, 0, 0);
            }
            else
            {
                iconInCircle.TextLabelControl.VerticalOptions = LayoutOptions.Start;
                iconInCircle.TextLabelControl.Margin = new Thickness(0);
            }
        }

        private static void ShowLabelPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            IconInCircle iconInCircle = (IconInCircle)bindable;
            // This directly overrides the visibility chosen by TextLabelPropertyChanged, in either
            // direction.
            iconInCircle.TextLabelControl.IsVisible = (bool)newValue;
        }

        /// <summary>
        /// Padding is applied only on the two edges that meet the chosen corner, pushing the
        /// sub-icon inward from that corner. For example, a padding of (6, 3) at TopRight gives
        /// Thickness(0, 3, 6, 0), in left, top, right, bottom order. The default case handles
        /// integer values outside the enum by treating them like TopLeft.
        /// </summary>
        private static Thickness GetPaddingForLocation(Point padding, IconInCircle.Location location)
        {
            switch (location)
            {
                case IconInCircle.Location.TopLeft:
                    return new Thickness(padding.X, padding.Y, 0, 0);
                case IconInCircle.Location.TopRight:
                    return new Thickness(0, padding.Y, padding.X, 0);
                case IconInCircle.Location.BottomLeft:
                    return new Thickness(padding.X, 0, 0, padding.Y);
                case IconInCircle.Location.BottomRight:
                    return new Thickness(0, 0, padding.X, padding.Y);
                default:
                    return new Thickness(padding.X, padding.Y, 0, 0);
            }
        }

        /// <summary>
        /// Left corners align text to the start and every other value to the end. An undefined enum
        /// value therefore lands on the right, while the padding helper treats it as top-left.
        /// </summary>
        private static TextAlignment GetHorizontalAlignmentForLocation(IconInCircle.Location location)
        {
            if (location == IconInCircle.Location.BottomLeft || 
                location == IconInCircle.Location.TopLeft)
            {
                return TextAlignment.Start;
            }
            return TextAlignment.End;
        }

        /// <summary>
        /// Top corners align to the start and every other value to the bottom. An out-of-range
        /// value thus aligns bottom while receiving top-left padding.
        /// </summary>
        private static TextAlignment GetVerticalAlignmentForLocation(IconInCircle.Location location)
        {
            if (location == IconInCircle.Location.TopRight || 
                location == IconInCircle.Location.TopLeft)
            {
                return TextAlignment.Start;
            }
            return TextAlignment.End;
        }

        private void Control_PropertyChanged(object sender, global::System.ComponentModel.PropertyChangedEventArgs args)
        {
            // The match is on the property name string, so the label follows every IconColor
            // change from the base class while this handler is subscribed.
            if (args.PropertyName == "IconColor")
            {
                TextLabelControl.TextColor = IconColor;
            }
        }

        public void Dispose()
        {
            // The handler is only unsubscribed. After Dispose, later IconColor changes stop
            // recolouring the text label, while all bindable-property callbacks keep working.
            PropertyChanged -= Control_PropertyChanged;
        }
    }
}
