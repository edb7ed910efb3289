/*
 * Frame with a bindable ShadowRadius that defaults to -1f and binds one way, from source to view.
 */
using Xamarin.Forms;

namespace RapidServiceRequest.Views.Controls
{
    public class RSRFrame : Frame
    {
        public static readonly BindableProperty ShadowRadiusProperty = BindableProperty.Create(nameof(ShadowRadius), typeof(float), typeof(RSRFrame), -1f, defaultBindingMode: BindingMode.OneWay);
        public float ShadowRadius
        {
            get => (float)GetValue(ShadowRadiusProperty);
            set => SetValue(ShadowRadiusProperty, value);
        }
    }
}
