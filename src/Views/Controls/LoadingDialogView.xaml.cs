/*
 * Shows a popup with the message passed to its constructor, ignores the hardware back button, and
 * closes itself through the app's dialog service.
 */
using System;
using Rg.Plugins.Popup.Pages;

using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.Controls
{
    public partial class LoadingDialogView : PopupPage
    {
        public LoadingDialogView(string text)
        {
            InitializeComponent();
            TextLabel.Text = text;
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so the user cannot dismiss the dialog this
            // way and only Hide closes it.
            return true;
        }
        public async void Hide()
        {
           await RSRApp.Instance.DialogService.HideDialogAsync(this);
        }
    }
}
