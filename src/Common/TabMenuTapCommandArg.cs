/*
 * Route argument naming the UITab tapped in a tabs menu, set once at construction.
 */
namespace RapidServiceRequest.Common
{
    public class TabMenuTapCommandArg : CommandRouteArg
    {
        public UITab TappedTab { get; }

        public TabMenuTapCommandArg(UITab tappedMenuItem)
        {
            TappedTab = tappedMenuItem;
        }
    }
}
