/*
 * Content view hooks for iOS safe area insets and orientation changes.
 */
using Xamarin.Forms;

namespace RapidServiceRequest.Views
{
    public interface IRSRContentView
    {
        void UpdateSafeAreaPaddingForIos(Thickness safeAreaInsets);
        void OnOrientationChanged(Orientation orientation);

    }
}
