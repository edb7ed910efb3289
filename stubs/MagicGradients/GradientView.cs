// Stands in for MagicGradients' GradientView: a view painted by its GradientSource, here through
// Xamarin.Forms' LinearGradientBrush as its Background.
using Xamarin.Forms;

namespace MagicGradients
{
    public class GradientView : BoxView
    {
        public static readonly BindableProperty GradientSourceProperty = BindableProperty.Create(
            nameof(GradientSource), typeof(LinearGradient), typeof(GradientView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((GradientView)bindable).Background = ((LinearGradient)newValue)?.ToBrush());

        public LinearGradient GradientSource
        {
            get => (LinearGradient)GetValue(GradientSourceProperty);
            set => SetValue(GradientSourceProperty, value);
        }
    }
}
