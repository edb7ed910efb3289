/*
 * Tabs menu contract that shows a list of UITab with one active, hides it, switches the active tab
 * and routes tap commands.
 */
using System.Collections.Generic;
using RapidServiceRequest.Common;

namespace RapidServiceRequest.Views
{
    public interface ITabsMenuProvider
    {
        UITab ActiveTab { get; }

        IReadOnlyList<UITab> TabsMenuItems { get; }

        void DisplayTabsMenu(IReadOnlyList<UITab> tabsMenus, UITab active);

        void HideTabsMenu();

        void RouteTabsMenuTapCommand(TabMenuTapCommandArg arg);

        void ActivateTab(UITab active);
    }
}
