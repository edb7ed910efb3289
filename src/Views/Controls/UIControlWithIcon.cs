/*
 * Provides an abstract ContentView base whose icon glyph is rendered by a Label that each subclass
 * supplies through IconLabelControl. The Icon, IconType and IconColor bindable properties each
 * have a static callback that pushes the new value into that Label. Icon controls both the text
 * and whether the Label shows at all. IconType is passed to ApplyFontAndRelated, and IconColor
 * sets the text colour. All three properties bind two-way by default.
 */
using Xamarin.Forms;

namespace RapidServiceRequest.Views.Controls
{
    public abstract class UIControlWithIcon : ContentView
    {
        public static readonly BindableProperty IconProperty =
                 BindableProperty.Create("Icon", typeof(string), typeof(UIControlWithIcon),
                default(string), BindingMode.TwoWay, null, new BindableProperty.BindingPropertyChangedDelegate(IconPropertyChanged));

        public string Icon
        {
            get { return (string)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public static readonly BindableProperty IconTypeProperty =
                 BindableProperty.Create("IconType", typeof(IconFontType), typeof(UIControlWithIcon),
                 IconFontType.Material, BindingMode.TwoWay, null, new BindableProperty.BindingPropertyChangedDelegate(IconTypePropertyChanged));

        public IconFontType IconType
        {
            get { return (IconFontType)GetValue(IconTypeProperty); }
            set { SetValue(IconTypeProperty, value); }
        }

        public static readonly BindableProperty IconColorProperty =
                 BindableProperty.Create("IconColor", typeof(Color), typeof(IconInCircle),
                 null, BindingMode.TwoWay, null, new BindableProperty.BindingPropertyChangedDelegate(IconColorPropertyChanged));

        public Color IconColor
        {
            get { return (Color)GetValue(IconColorProperty); }
            set { SetValue(IconColorProperty, value); }
        }

        /// <summary>
        /// Every property callback dereferences this, so a subclass must have the Label ready
        /// before any of the three properties is first set.
        /// </summary>
        protected abstract Label IconLabelControl { get; }

        protected static void IconPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var c = (UIControlWithIcon)bindable;
            var s = newValue as string;

            // Null, empty and whitespace-only values all hide the Label; "x" shows it with that
            // text.
            if (s != null && !string.IsNullOrWhiteSpace(s))
            {
                c.IconLabelControl.IsVisible = true;
                c.IconLabelControl.Text = s;
            }
            else
            {
                // Text is left unchanged here, so the previous glyph stays in the Label and only
                // its visibility changes.
                c.IconLabelControl.IsVisible = false;   
            }
        }

        private static void IconTypePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var c = (UIControlWithIcon)bindable;
            // The bindable property is typed IconFontType, so newValue can be unboxed directly.
            var icFontType = (IconFontType)newValue;

            c.IconLabelControl.ApplyFontAndRelated(icFontType);
        }

        private static void IconColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var c = (UIControlWithIcon)bindable;
            var color = (Color)newValue;

            c.IconLabelControl.TextColor = color;
        }
    }
}
