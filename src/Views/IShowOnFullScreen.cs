/*
 * Contract to show a screen view full screen, optionally keeping the previous one, and to hide one
 * or all, optionally sending a command back.
 */
using RapidServiceRequest.Common;

namespace RapidServiceRequest.Views
{
    public interface IShowOnFullScreen
    {
        void ShowOnFullScreen(object sender, RSRScreenContentView control, UICommand command, bool keepPrevious = false);

        void HideOnFullScreen(object sender, RSRScreenContentView control, UICommand sendToPreviousCommand = null);

        void HideAllOnFullScreen(object sender);
    }
}
