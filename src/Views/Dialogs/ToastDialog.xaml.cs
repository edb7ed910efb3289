/*
 * Shows a popup with a message that closes itself through the app's dialog service after five
 * seconds or when its content is tapped.
 */
using System;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToastDialog : PopupPage
    {

        public ToastDialog(string message)
        {

            InitializeComponent();

            MessageLabel.Text = message;

            Device.StartTimer(TimeSpan.FromSeconds(5), () =>
            {
                Hide();
                // Returning false stops the timer, so it fires only once.
                return false;
            });

        }

        private async void Hide()
        {
            await RSRApp.Instance.DialogService.HideDialogAsync(this);
        }

        private void Content_Tapped(object sender, EventArgs e)
        {
            Hide();
        }

    }
}
