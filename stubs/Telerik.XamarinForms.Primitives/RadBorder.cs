// Stands in for Telerik's RadBorder: a ContentView with a border colour, a per-side border thickness and
// per-corner radii (both Thickness). The content is laid out inside BorderThickness and then Padding;
// painting the border and clipping the corners is the platform renderer's part, as for Xamarin.Forms' Frame.
using Xamarin.Forms;

namespace Telerik.XamarinForms.Primitives
{
    public class RadBorder : ContentView
    {
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(RadBorder), Color.Default);

        public static readonly BindableProperty BorderThicknessProperty =
            BindableProperty.Create(nameof(BorderThickness), typeof(Thickness), typeof(RadBorder), default(Thickness),
                propertyChanged: (b, o, n) => ((RadBorder)b).InvalidateLayout());

        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(Thickness), typeof(RadBorder), default(Thickness));

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public Thickness BorderThickness
        {
            get => (Thickness)GetValue(BorderThicknessProperty);
            set => SetValue(BorderThicknessProperty, value);
        }

        public Thickness CornerRadius
        {
            get => (Thickness)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            var t = BorderThickness;
            base.LayoutChildren(x + t.Left, y + t.Top, width - t.HorizontalThickness, height - t.VerticalThickness);
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var t = BorderThickness;
            var size = base.OnMeasure(widthConstraint - t.HorizontalThickness, heightConstraint - t.VerticalThickness);
            return new SizeRequest(
                new Size(size.Request.Width + t.HorizontalThickness, size.Request.Height + t.VerticalThickness),
                new Size(size.Minimum.Width + t.HorizontalThickness, size.Minimum.Height + t.VerticalThickness));
        }
    }
}
