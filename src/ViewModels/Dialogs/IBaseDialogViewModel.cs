/*
 * Dialog view model contract that handles background taps and closes the popup.
 */
using System;

namespace RapidServiceRequest.ViewModels.Dialogs
{
    public interface IBaseDialogViewModel
    {
        void OnBackgroundTapped(object sender, EventArgs e);
        void ClosePopup();
    }
}
