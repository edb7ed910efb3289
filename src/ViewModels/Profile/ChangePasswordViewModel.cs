/*
 * Backs a change-password form in which three text fields drive validity flags, and those flags
 * enable or disable the header's save action. Each edit of the old password cancels the previous
 * token source and starts a background check through OldPasswordTextChanged. That check stores its
 * result and refreshes the header button on the main thread. Init clears the fields and flags
 * before the form is reused, and TryUpdatePassword verifies the old password again before sending
 * the new one. IsBusy is shared by the background check and the update: a check waits while it is
 * set, and an update returns false.
 */
using Newtonsoft.Json;
using RapidServiceRequest.Common;
using RapidServiceRequest.Data;
using RapidServiceRequest.Dto;
using RapidServiceRequest.Models;
using RapidServiceRequest.Resx;
using RapidServiceRequest.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Threading.Tasks;
using RapidServiceRequest.Views;
using RapidServiceRequest.Views.Controls;
using System;
using RapidServiceRequest.Services;
using System.Threading;

namespace RapidServiceRequest.ViewModels.Profile
{
    public class ChangePasswordViewModel : BaseEditViewModel
	{
		private string oldPassword;
		private string newPassword;
		private string newPasswordConfirmation;

		/// <summary>
		/// Result of the most recent finished server check. It is read only through
		/// IsOldPasswordValid, which reports true while HasChanges is false whatever this holds.
		/// </summary>
		private bool isOldPasswordValid;
		/// <summary>
		/// &amp;&amp; binds tighter than ||, so this reads as !HasChanges || (differs &amp;&amp;
		/// passes ValidationUtil). Before any edit, every field flag reports valid so the fresh
		/// form shows no errors.
		/// </summary>
		public bool IsNewPasswordValid => 
			!HasChanges || NewPassword != OldPassword && ValidationUtil.IsPasswordValid(NewPassword);
		public bool IsNewPasswordConfirmationValid => !HasChanges || NewPasswordConfirmation == NewPassword && IsNewPasswordValid;
		/// <summary>
		/// Unlike the field flags, this is false until something has been edited, which keeps save
		/// disabled on a freshly opened form.
		/// </summary>
		public bool IsFormValid => HasChanges && IsOldPasswordValid && IsNewPasswordValid && IsNewPasswordConfirmationValid;
		public bool IsOldPasswordValid => HasChanges ? isOldPasswordValid : true;

		/// <summary>
		/// One source per old-password edit. Cancelling the previous source makes a check still in
		/// its delay return without calling the server.
		/// </summary>
		private CancellationTokenSource oldPasswordVerifyCancellationTokenSource; 

		public ChangePasswordViewModel(
			IHeaderAction headerActionProvider, 
			AppData appData
		) : base(headerActionProvider, appData) { }

		public string OldPassword
		{
			get { return oldPassword; }
			set
			{
				if(!SetProperty(ref oldPassword, value))
				{
					return;
				}
				HasChanges = true;
				oldPasswordVerifyCancellationTokenSource?.Cancel();
				oldPasswordVerifyCancellationTokenSource = new CancellationTokenSource();
                // Blank or whitespace-only text starts no check, so isOldPasswordValid keeps the
                // result of the last check that ran.
                if (!string.IsNullOrWhiteSpace(oldPassword))
                {
                    Task.Run(async () =>
                    {
                        await OldPasswordTextChanged(oldPasswordVerifyCancellationTokenSource.Token);
                    });
                }
                
            }
		}

		public string NewPassword
		{
			get { return newPassword; }
			set
			{
				if(!SetProperty(ref newPassword, value))
				{
					return;
				}
				HasChanges = true;
				// The confirmation flag also depends on NewPassword, because the confirmation must
				// equal it and the new password must be valid.
				OnPropertyChanged("IsNewPasswordValid");
				OnPropertyChanged("IsNewPasswordConfirmationValid");
				UpdateHeaderActionButtonState(IsFormValid);
			}
		}

		public string NewPasswordConfirmation
		{
			get { return newPasswordConfirmation; }
			set
			{
				if(!SetProperty(ref newPasswordConfirmation, value))
				{
					return;
				}
				HasChanges = true;
				OnPropertyChanged("IsNewPasswordConfirmationValid");
				UpdateHeaderActionButtonState(IsFormValid);
			}
		}

		/// <summary>
		/// Runs on a pool thread. After any running check or update finishes, it waits 600 ms more.
		/// Each keystroke cancels the previous token, so during fast typing only the last edit, 600
		/// ms after it, reaches the server.
		/// </summary>
		public async Task OldPasswordTextChanged(CancellationToken cancellationToken)
		{
			// A check still waiting for the server is let finish first, so the latest text is
			// always checked after it.
			while (IsBusy)
			{
				await Task.Delay(100);
			}
            await Task.Delay(600);
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }
            IsBusy = true;

			// Any exception or error response leaves this false, so a failed call counts as a
			// wrong old password.
			bool isVerified = false;

			try
			{
				if (!OldPassword.IsNullOrWhitespace())
				{
					// Reads OldPassword at this point rather than the text from when the edit
					// started, so the latest text is the one verified.
					UserDto response = await appData.AuthenticationRemoteService.VerifyPassword(appData, appData.LoggedUser, OldPassword);
					isVerified = !response.IsError;
				}
			}
			catch (Exception)
			{
			}
			finally
            {
                // The flag and the header state change on the UI thread. IsBusy is cleared right
                // after posting, without waiting for this callback to run.
                Device.BeginInvokeOnMainThread(() =>
				{
					isOldPasswordValid = isVerified;
					OnPropertyChanged("IsOldPasswordValid");
					UpdateHeaderActionButtonState(IsFormValid);
				});
				IsBusy = false;
			}
		}

		/// <summary>
		/// Sets the header to close and disabled save. It writes the backing fields directly, so
		/// the setters do not set HasChanges or start a server check. It then raises notifications
		/// so bound entries show empty and every flag shows valid.
		/// </summary>
		public void Init()
		{
			SetHeaderFlags(UIHeaderFlags.BackClose, UIHeaderFlags.ActionSave, UIHeaderFlags.ActionDisabled);
			HasChanges = false;
			//Clear late data
			oldPassword = null;
			newPassword = null;
			newPasswordConfirmation = null;
			OnPropertyChanged("OldPassword");
			OnPropertyChanged("NewPassword");
			OnPropertyChanged("NewPasswordConfirmation");
			OnPropertyChanged("IsOldPasswordValid");
			OnPropertyChanged("IsNewPasswordValid");
			OnPropertyChanged("IsNewPasswordConfirmationValid");
		}

		/// <summary>
		/// Returns true only when both the verify call and the update call succeed, and returns
		/// false at once while busy. Error responses hide the dialog and show their MessageID on
		/// the main thread; exceptions show a message from here.
		/// </summary>
		public async Task<bool> TryUpdatePassword()
		{
			if (IsBusy)
			{
				return false;
			}
			IsBusy = true;
			bool isUpdated = false;

            LoadingDialogView loadingDialog = null;
            // The dialog is shown through the main thread; the update waits until it is there, so
            // every hide below finds it.
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                loadingDialog = await RSRApp.Instance.DialogService.ShowLoadingDialog(AppResources.Updating);
            });

            try
            {
                UserDto verifyOldPasswordResponse = await appData.AuthenticationRemoteService.VerifyPassword(appData, appData.LoggedUser, OldPassword);
                if (verifyOldPasswordResponse.IsError)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        loadingDialog?.Hide();
                        await DisplayError(verifyOldPasswordResponse.MessageID);
                    });
                    // The early return still runs the finally block, which clears IsBusy and posts
                    // another Hide.
                    return isUpdated;
                }

                UserDto updatedUserResponse = await appData.AuthenticationRemoteService.UpdatePassword(appData.LoggedUser.UserID, NewPassword);
                if (updatedUserResponse.IsError)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        loadingDialog?.Hide();
                        await DisplayError(updatedUserResponse.MessageID);
                    });
                    return isUpdated;
                }

                isUpdated = true;
            }
            catch (NoNetworkConnectionException)
            {
                await DisplayError(AppResources.NoNetworkErrorMessage, AppResources.Error);
            }
            catch (Exception)
            {
                await DisplayError("");
            }
            finally
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    loadingDialog?.Hide();
                });
                IsBusy = false;
            }

            return isUpdated;
		}
	}
}
