/*
 * Shows the app's dialogs as Rg.Plugins.Popup pages, except error dialogs, which use a plain alert
 * on the current main page. Most Show methods follow one sequence: build a view model with the
 * caller's texts, using localized defaults for blank ones; push its dialog; await the view model's
 * GetDialogResult; then pop the whole popup stack and return the result. The MessageWithTitle
 * overloads only unpack the title and the message. Toast and loading dialogs are pushed without
 * waiting for a result, and HideDialogAsync can remove such a page later.
 */
namespace RapidServiceRequest.Common
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Rg.Plugins.Popup.Contracts;
    using Rg.Plugins.Popup.Pages;
    using Rg.Plugins.Popup.Services;
    using RapidServiceRequest.Data;
    using RapidServiceRequest.Models;
    using RapidServiceRequest.Resx;
    using RapidServiceRequest.ViewModels.Dialogs;
    using RapidServiceRequest.ViewModels.Jobsites;
    using RapidServiceRequest.ViewModels.Profile;
    using RapidServiceRequest.ViewModels.ServiceClients;
    using RapidServiceRequest.Views.Controls;
    using RapidServiceRequest.Views.Dialogs;
    using RapidServiceRequest.Views.Jobsites;
    using RapidServiceRequest.Views.Profile;
    using RapidServiceRequest.Views.ServiceClients;
    using Xamarin.Forms;
    using RapidServiceRequest.Extensions;

    /// <summary>
    /// Implements IDialogService interface to provide default implementation of showing dialogs like Alert and Confirmation.
    /// </summary>
    public class DialogService : IDialogService
    {
        #region Private Variables

        /// <summary>
        /// The shared popup stack from PopupNavigation.Instance. Every dialog here is pushed onto
        /// it, and the awaited dialogs clear it with PopAllAsync.
        /// </summary>
        private readonly IPopupNavigation popupNavigation;

        #endregion

        #region Constructors

        public DialogService()
        {
            popupNavigation = PopupNavigation.Instance;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Read on each call, so an alert goes to whichever page is the main page at that moment.
        /// </summary>
        private Page currentMainPage => Application.Current.MainPage;

        /// <summary>
        /// A blank or whitespace-only button text is replaced by the localized OK label before the
        /// alert is shown.
        /// </summary>
        public async Task ShowErrorDialogAsync(AppData appData, string title, string message, string cancelButtonText = "")
        {
            if (cancelButtonText.IsNullOrWhitespace())
            {
                cancelButtonText = AppResources.OkCapitalized;
            }

            await currentMainPage.DisplayAlert(title, message, cancelButtonText);
        }

        public async Task ShowErrorDialogAsync(AppData appData, MessageWithTitle msg, string cancelButtonText = "")
        {
            await ShowErrorDialogAsync(appData, msg.Title, msg.Message, cancelButtonText);
        }

        public async Task<bool> ShowConfirmationDialogAsync(AppData appData, string title, string message, string confirmButtonText = "", string cancelButtonText = "")
        {
            // Blank or whitespace button texts fall back to the localized Yes and No labels.
            ConfirmationDialogViewModel vm = new ConfirmationDialogViewModel(appData)
            {
                Title = title,
                Message = message,
                ConfirmButtonText = !confirmButtonText.IsNullOrWhitespace() ? confirmButtonText : AppResources.Yes,
                CancelButtonText = !cancelButtonText.IsNullOrWhitespace() ? cancelButtonText : AppResources.No
            };

            var dlg = new ConfirmationDialog(vm);
            await popupNavigation.PushAsync(dlg);

            // The method waits here until the view model produces its result, and the dialog stays
            // on screen until then.
            var result = await vm.GetDialogResult();

            // PopAllAsync clears the entire popup stack, not only this dialog, so a toast or
            // loading popup pushed earlier is closed as well.
            await popupNavigation.PopAllAsync();

            return result;
        }

        public async Task<bool> ShowJobConfirmationDialogAsync(AppData appData, string date, string time)
        {
            JobConfirmationDialogViewModel vm = new JobConfirmationDialogViewModel(appData)
            {
                Title = AppResources.JobConfirmation,
                Date = date,
                Time = time,
                ConfirmButtonText = AppResources.Confirm,
                CancelButtonText = AppResources.Cancel

            };

            var dlg = new JobConfirmationDialog(vm);
            await popupNavigation.PushAsync(dlg);

            var result = await vm.GetDialogResult();

            await popupNavigation.PopAllAsync();

            return result;
        }

        /// <summary>
        /// Passes the quit-edit title, message and button texts, and returns the confirmation
        /// dialog's result unchanged.
        /// </summary>
        public Task<bool> ConfirmBackActionWhenEditing(AppData appData)
        {
            return ShowConfirmationDialogAsync(appData, AppResources.QuitEditTitle, AppResources.QuitEditMessage, AppResources.QuitEditConfirm, AppResources.QuitEditCancel);
        }

        public async Task<bool> ShowConfirmationDialogAsync(AppData appData, MessageWithTitle msg, string confirmButtonText = "", string cancelButtonText = "")
        {
            return await ShowConfirmationDialogAsync(appData, msg.Title, msg.Message, confirmButtonText, cancelButtonText);
        }  

        public async Task ShowOkayDialogAsync(AppData appData, string title, string message, string okayButtonText = "")
        {
            OkayDialogViewModel vm = new OkayDialogViewModel(appData)
            {
                Title = title,
                Message = message,
                OkayButtonText = !okayButtonText.IsNullOrWhitespace() ? okayButtonText : AppResources.OkCapitalized
            };

            var dlg = new OkayDialog(vm);
            await popupNavigation.PushAsync(dlg);

            // The result is discarded. Awaiting it only keeps the dialog open until the view model
            // completes.
            _ = await vm.GetDialogResult();

            await popupNavigation.PopAllAsync();
        }

        public async Task ShowOkayDialogAsync(AppData appData, MessageWithTitle msg, string okayButtonText = "")
        {
            await ShowOkayDialogAsync(appData, msg.Title, msg.Message, okayButtonText);
        }

        public async Task<YesNoCancelDialogViewModel.YesNoCancel> ShowYesNoCancelDialogAsync(AppData appData, string title, string message)
        {
            YesNoCancelDialogViewModel vm = new YesNoCancelDialogViewModel(appData)
            {
                Title = title,
                Message = message
            };

            var dlg = new YesNoCancelDialog(vm);
            await popupNavigation.PushAsync(dlg);

            var result = await vm.GetDialogResult();

            await popupNavigation.PopAllAsync();

            return result;
        }

        public async Task<YesNoCancelDialogViewModel.YesNoCancel> ShowYesNoCancelDialogAsync(AppData appData, MessageWithTitle msg)
        {
            return await ShowYesNoCancelDialogAsync(appData, msg.Title, msg.Message);
        }

        public async Task<bool> ShowAddServiceClientDialogAsync(AppData appData)
        {
            // Opens the wizard at its activation-code step.
            ScAddViewModel viewModel = new ScAddViewModel(appData)
            {
                CurrentStep = ScAddViewModel.WizardStep.EnterActivationCode
            };

            var dlg = new ScAddDialog(viewModel);
            await popupNavigation.PushAsync(dlg);

            var result = await viewModel.GetDialogResult();

            await popupNavigation.PopAllAsync();

            return result;
        }

        public async Task<bool> ShowVerifyJobsiteDialog(AppData appData, Jobsite jobsite, int? clientID = null, int? contactPersonID = null, int? localJobsiteID = null)
        {
            bool isSuccess = false;
            // Any exception from building, showing or closing the dialog is swallowed. isSuccess
            // keeps its last value, so a failure before the result arrives returns false.
            try
            {
                var viewModel = new VerifyJobsiteViewModel(appData, jobsite, clientID, contactPersonID, localJobsiteID);
                var popup = new JobsiteVerifyDialog(viewModel);
                await popupNavigation.PushAsync(popup);

                isSuccess = await viewModel.GetDialogResult();

                await popupNavigation.PopAllAsync();
            }
            catch (Exception)
            {

            }

            return isSuccess;
        }

        public async Task ShowSupportDialog(AppData appData)
        {
            // Exceptions are swallowed, so callers always get a task that completes without
            // throwing.
            try
            {
                var viewModel = new RequestSupportViewModel(appData);
                var popup = new RequestSupportDialog(viewModel);
                await popupNavigation.PushAsync(popup);

                await viewModel.GetDialogResult();

                await popupNavigation.PopAllAsync();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Pushed without awaiting a result. The toast stays on the stack until something removes
        /// it, such as a later PopAllAsync or HideDialogAsync.
        /// </summary>
        public async Task ShowToastDialog(string message)
        {
            ToastDialog toastPopup = new ToastDialog(message);

            await popupNavigation.PushAsync(toastPopup);

        }

        /// <summary>
        /// The PopupStack check makes this a no-op for a page that is already gone, for example
        /// after another dialog called PopAllAsync.
        /// </summary>
        public async Task HideDialogAsync(PopupPage dialog)
        {
            if (popupNavigation.PopupStack.Contains(dialog))
            {
                await popupNavigation.RemovePageAsync(dialog);
            }
        }

        /// <summary>
        /// Returns the pushed page so that the caller can later pass it to HideDialogAsync.
        /// </summary>
        public async Task<LoadingDialogView> ShowLoadingDialog(string message)
        {
            LoadingDialogView loadingDialog = new LoadingDialogView(message);
           
            await popupNavigation.PushAsync(loadingDialog);

            return loadingDialog;
        }

        #endregion
    }
}
