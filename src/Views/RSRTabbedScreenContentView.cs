/*
 * An abstract screen that shows one of several tab views inside a container. Subclasses supply the
 * tabs through CreateTabs and the container through TabContainer. Showing a tab hides and removes
 * the current view, adds the new one, calls OnShown and records it as ActiveContentView. Inherited
 * header routing and tab-menu taps are forwarded to that same view. Menu display and tab
 * highlighting go to the nearest ITabsMenuProvider ancestor.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RapidServiceRequest.Views
{
    public abstract class RSRTabbedScreenContentView : RSRScreenContentView, ITabsMenuProvider
    {
        protected List<UITabControlHolder> Tabs;
        protected abstract List<UITabControlHolder> CreateTabs();

        public UITab ActiveTab { get; private set; }

        protected abstract Layout<View> TabContainer { get; }

        public IReadOnlyList<UITab> TabsMenuItems
        {
            get
            {
                // A new list is built on each read, so Tabs must not be null.
                return Tabs.Select(p => p.Tab).ToList();
            }
        }
        public RSRTabbedScreenContentView()
        {
            // This runs in the base constructor before any derived constructor body. Overrides of
            // CreateTabs cannot rely on fields set there.
            Tabs = CreateTabs();
        }

        #region Tabs
        public void ResetActiveTabsMenuItem()
        {
            // Only the recorded tab is cleared. The shown view and the menu are left as they are.
            ActiveTab = null;
        }

        public virtual void DisplayTabsMenu(IReadOnlyList<UITab> menuItems, UITab active)
        {
            this.GetParent<ITabsMenuProvider>()?.DisplayTabsMenu(menuItems, active);
        }

        public virtual void HideTabsMenu()
        {
            this.GetParent<ITabsMenuProvider>()?.HideTabsMenu();
        }

        public virtual void RouteTabsMenuTapCommand(TabMenuTapCommandArg arg)
        {
            if (arg == null) throw new Exception("Invalid action mode");
            // Taps are forwarded only when the active view itself provides tabs. Otherwise this
            // view handles them directly.
            ITabsMenuProvider p = this.ActiveContentView as ITabsMenuProvider;
            if (p != null)
            {
                p.RouteTabsMenuTapCommand(arg);
            }

            if (!arg.Handled)
            {
                TabsMenuTapCommandReceived(arg);
            }
        }

        public virtual void TabsMenuTapCommandReceived(TabMenuTapCommandArg arg)
        {
            
        }

        protected virtual void DisplayTab(int tabItemId, UICommand command)
        {
            var tab = Tabs.FirstOrDefault(p => p.Tab.ItemId == tabItemId);
            // An unknown id leaves everything unchanged.
            if (tab == null) return;
            DisplayTab(tab, command);
            // The menu is updated after the view has been swapped in.
            ActivateTab(tab.Tab);
        }

        protected virtual void ToggleTabItemVisiblity(int tabItemId, bool visible)
        {
            var tab = Tabs.FirstOrDefault(p => p.Tab.ItemId == tabItemId);
            if (tab == null) return;
            // Only the flag changes. A tab that is currently shown is not removed.
            tab.Tab.IsTabVisible = visible;
        }

        protected virtual void DisplayTab(UITabControlHolder tabHolder, UICommand command)
        {
            if (ActiveContentView != null)
            {
                ActiveContentView.OnHide();
                // The active view may have left the container already, so removal is guarded.
                if (TabContainer.Children.Contains(ActiveContentView))
                {
                    TabContainer.Children.Remove(ActiveContentView);
                }
            }

            // The new view is added to the container before OnShown, and ActiveTab is set last.
            ActiveContentView = tabHolder.View;
            TabContainer.Children.Add(ActiveContentView);
            ActiveContentView.OnShown(this, command);
            ActiveTab = tabHolder.Tab;
        }
        public virtual void ActivateTab(UITab active)
        {
            this.GetParent<ITabsMenuProvider>()?.ActivateTab(active);
        }
        #endregion
    }
}
