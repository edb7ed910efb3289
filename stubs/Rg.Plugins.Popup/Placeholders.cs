// Stands in for the Rg.Plugins.Popup namespaces that the app only imports with `using`
// (Rg.Plugins.Popup.Events, Rg.Plugins.Popup.Extensions); one type each so the namespaces exist.
using System;

namespace Rg.Plugins.Popup.Events
{
    public class PopupNavigationEventArgs : EventArgs
    {
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtensions
    {
    }
}
