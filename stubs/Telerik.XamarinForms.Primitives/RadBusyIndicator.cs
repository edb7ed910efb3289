// Stands in for Telerik's RadBusyIndicator: a Xamarin.Forms ActivityIndicator that runs while IsBusy, in
// the animation colour and size. The platform spinner has one animation, so AnimationType only names it.
using Xamarin.Forms;

namespace Telerik.XamarinForms.Primitives
{
    public enum AnimationType
    {
        Animation1,
        Animation2,
        Animation3,
        Animation4,
        Animation5,
        Animation6,
        Animation7,
        Animation8,
        Animation9,
        Animation10
    }

    public class RadBusyIndicator : ContentView
    {
        public static readonly BindableProperty AnimationContentColorProperty =
            BindableProperty.Create(nameof(AnimationContentColor), typeof(Color), typeof(RadBusyIndicator), Color.Default);

        public static readonly BindableProperty AnimationContentHeightRequestProperty =
            BindableProperty.Create(nameof(AnimationContentHeightRequest), typeof(double), typeof(RadBusyIndicator), -1d);

        public static readonly BindableProperty AnimationContentWidthRequestProperty =
            BindableProperty.Create(nameof(AnimationContentWidthRequest), typeof(double), typeof(RadBusyIndicator), -1d);

        public static readonly BindableProperty AnimationTypeProperty =
            BindableProperty.Create(nameof(AnimationType), typeof(AnimationType), typeof(RadBusyIndicator), AnimationType.Animation1);

        public static readonly BindableProperty IsBusyProperty =
            BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(RadBusyIndicator), false);

        public RadBusyIndicator()
        {
            var indicator = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            indicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(nameof(IsBusy), source: this));
            indicator.SetBinding(ActivityIndicator.ColorProperty, new Binding(nameof(AnimationContentColor), source: this));
            indicator.SetBinding(HeightRequestProperty, new Binding(nameof(AnimationContentHeightRequest), source: this));
            indicator.SetBinding(WidthRequestProperty, new Binding(nameof(AnimationContentWidthRequest), source: this));
            // The spinner is this view's Content, so assigning Content from outside replaces it;
            // in Telerik's RadBusyIndicator, Content holds the caller's own view rather than the
            // busy animation.
            Content = indicator;
        }

        public Color AnimationContentColor
        {
            get => (Color)GetValue(AnimationContentColorProperty);
            set => SetValue(AnimationContentColorProperty, value);
        }

        public double AnimationContentHeightRequest
        {
            get => (double)GetValue(AnimationContentHeightRequestProperty);
            set => SetValue(AnimationContentHeightRequestProperty, value);
        }

        public double AnimationContentWidthRequest
        {
            get => (double)GetValue(AnimationContentWidthRequestProperty);
            set => SetValue(AnimationContentWidthRequestProperty, value);
        }

        public AnimationType AnimationType
        {
            get => (AnimationType)GetValue(AnimationTypeProperty);
            set => SetValue(AnimationTypeProperty, value);
        }

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }
    }
}
