// Stands in for Rg.Plugins.Popup's PopupNavigation: one popup stack, kept apart from the Forms navigation
// and modal stacks; nothing is drawn, pages only appear and disappear.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();
    }

    internal class PopupNavigationImpl : IPopupNavigation
    {
        private readonly List<PopupPage> stack = new List<PopupPage>();

        public PopupNavigationImpl()
        {
            PopupStack = stack.AsReadOnly();
        }

        public IReadOnlyList<PopupPage> PopupStack { get; }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (stack.Contains(page))
            {
                throw new InvalidOperationException("The page has been pushed already.");
            }

            stack.Add(page);
            ((IPageController)page).SendAppearing();
            // Here animate is ignored and nothing is awaited: both appearing-animation hooks run
            // back to back, and the task is already complete, whereas Rg.Plugins.Popup plays the
            // page's animation between them.
            page.SendAppearingAnimation();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            if (stack.Count == 0)
            {
                throw new InvalidOperationException("No page in the popup stack.");
            }

            return RemovePageAsync(stack[stack.Count - 1], animate);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            while (stack.Count > 0)
            {
                await PopAsync(animate);
            }
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (!stack.Remove(page))
            {
                throw new InvalidOperationException("The page has not been pushed yet or has been removed already.");
            }

            ((IPageController)page).SendDisappearing();
            return Task.CompletedTask;
        }
    }
}
