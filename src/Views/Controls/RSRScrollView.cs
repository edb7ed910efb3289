/*
 * Tracks whether the scroll offset is at the top or the bottom, updating both flags on every
 * Scrolled event. The OneWayToSource mode pushes them out to the bound source rather than reading
 * them from it.
 */
using Xamarin.Forms;

namespace RapidServiceRequest.Views.Controls
{
    public class RSRScrollView : ScrollView
    {
        public static readonly BindableProperty IsScrolledToTopProperty = BindableProperty.Create(
            "IsScrolledToTop",
            typeof(bool),
            typeof(RSRRadioButton),
            true,
            BindingMode.OneWayToSource
        );

        public static readonly BindableProperty IsScrolledToBottomProperty = BindableProperty.Create(
            "IsScrolledToBottom",
            typeof(bool),
            typeof(RSRRadioButton),
            false,
            BindingMode.OneWayToSource
        );

        public bool IsScrolledToTop
        {
            get { return (bool)GetValue(IsScrolledToTopProperty); }
            set { SetValue(IsScrolledToTopProperty, value); }
        }

        public bool IsScrolledToBottom
        {
            get { return (bool)GetValue(IsScrolledToBottomProperty); }
            set { SetValue(IsScrolledToBottomProperty, value); }
        }

        public RSRScrollView()
        {
            // Gives the top flag its value before any Scrolled event has fired.
            IsScrolledToTop = true;
            Scrolled += RSRScrollView_Scrolled;
        }

        private void RSRScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            // This is the largest reachable offset: content 1000 high in a 400 high view gives
            // 600, so ScrollY 600 makes the bottom flag true. If the content is shorter than the
            // view, the value is negative and the bottom flag is true on any scroll at offset 0 or
            // more.
            double maxNegative = ContentSize.Height - Height;
            // Offsets of zero or less, such as an overscroll bounce, count as the top.
            IsScrolledToTop = e.ScrollY <= 0;
            IsScrolledToBottom = maxNegative <= e.ScrollY;
        }
    }
}
