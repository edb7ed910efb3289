// Stands in for Rg.Plugins.Popup's PopupPage: a ContentPage shown above the current page by PopupNavigation.
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public event EventHandler BackgroundClicked;

        public bool CloseWhenBackgroundIsClicked { get; set; } = true;

        public bool BackgroundInputTransparent { get; set; }

        public bool HasSystemPadding { get; set; } = true;

        protected virtual void OnAppearingAnimationBegin()
        {
        }

        protected virtual void OnAppearingAnimationEnd()
        {
        }

        internal void SendAppearingAnimation()
        {
            OnAppearingAnimationBegin();
            OnAppearingAnimationEnd();
        }

        /// <summary>
        /// What a tap outside the content does: raises BackgroundClicked, then closes the page if
        /// CloseWhenBackgroundIsClicked and a handler has not already closed it.
        /// </summary>
        public async void SendBackgroundClick()
        {
            BackgroundClicked?.Invoke(this, EventArgs.Empty);
            if (CloseWhenBackgroundIsClicked && PopupNavigation.Instance.PopupStack.Contains(this))
            {
                await PopupNavigation.Instance.RemovePageAsync(this);
            }
        }
    }
}
