/*
 * Edits the logged-in user's name, email and phone, plus a 24-hour-clock preference. Assigning
 * User subscribes to that object's PropertyChanged, so each field edit re-evaluates that field's
 * flag, the form flag and the header save button, and sets HasChanges. TrySaveUser sends the user
 * to the user table and, only when no error comes back, copies changed fields onto
 * appData.LoggedUser and stores the preference.
 */
using Newtonsoft.Json;
using RapidServiceRequest.Common;
using RapidServiceRequest.Data;
using RapidServiceRequest.Dto;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Models;
using RapidServiceRequest.Resx;
using RapidServiceRequest.Views;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using LoadingDialogView = RapidServiceRequest.Views.Controls.LoadingDialogView;
using RapidServiceRequest.Services;

namespace RapidServiceRequest.ViewModels.Profile
{
    public class ProfileEditViewModel : BaseEditViewModel
	{
		User user;
		/// <summary>
		/// Read from preferences in the constructor and written back only by a successful
		/// TrySaveUser.
		/// </summary>
		bool isUseMilitaryTime;
		public ProfileEditViewModel(
			IHeaderAction headerActionProvider, 
			AppData appData
		) : base(headerActionProvider, appData)
		{
			isUseMilitaryTime = Preferences.Get("is_use_military_time", false);
		}

		public User User
		{
			get { return user; }
			set
            {
				// Detaching from the old object first stops edits to a user no longer shown from
				// changing these flags. Assigning the same object again detaches and reattaches
				// it, so the handler stays attached once.
				if(user != null)
				{
                    user.PropertyChanged -= OnUserPropertyChanged;
                }
				
				SetProperty(ref user, value);
                
				if(user != null)
				{
                    user.PropertyChanged += OnUserPropertyChanged;
                }

                OnPropertyChanged(nameof(IsFirstNameValid));
                OnPropertyChanged(nameof(IsLastNameValid));
                OnPropertyChanged(nameof(IsEmailValid));
                OnPropertyChanged(nameof(IsPhoneValid));
                OnPropertyChanged(nameof(IsFormValid));
                UpdateHeaderActionButtonState(IsFormValid);

                SetHeaderFlags(UIHeaderFlags.BackClose, UIHeaderFlags.ActionSave, UIHeaderFlags.ActionDisabled);
                // Set last, so that loading a user does not count as an edit.
                HasChanges = false;
            }
        }

		public bool IsUseMilitaryTime
		{
			get { return isUseMilitaryTime; }
			set
			{
				if (SetProperty(ref isUseMilitaryTime, value))
				{
					UpdateHeaderActionButtonState(IsFormValid);
					HasChanges = true;
				}
			}
		}

		public bool IsFormValid => IsFirstNameValid && IsLastNameValid && IsEmailValid && IsPhoneValid;
		/// <summary>
		/// With User null, the chain gives null, ?? gives false, and the negation gives true. Every
		/// field flag therefore reports valid with no user. A FirstName of "  " gives false.
		/// </summary>
		public bool IsFirstNameValid => !(User?.FirstName.IsNullOrWhitespace() ?? false);
        public bool IsLastNameValid => !(User?.LastName.IsNullOrWhitespace() ?? false);
        /// <summary>
        /// Email and Phone must also pass ValidationUtil, which receives null when User is null.
        /// </summary>
        public bool IsEmailValid =>
			!(User?.Email.IsNullOrWhitespace() ?? false) && ValidationUtil.IsEmailValid(User?.Email);
        public bool IsPhoneValid =>
			!(User?.Phone.IsNullOrWhitespace() ?? false) && ValidationUtil.IsPhoneValid(User?.Phone);

		/// <summary>
		/// Returns false while busy. The loading dialog is hidden and IsBusy cleared in finally on
		/// every path, including the early returns.
		/// </summary>
		public async Task<bool> TrySaveUser()
		{
			if (IsBusy)
			{
				return false;
			}
			IsBusy = true;
			bool isSaved = false;

            LoadingDialogView loadingDialog = await RSRApp.Instance.DialogService.ShowLoadingDialog(AppResources.Updating);

            try
			{
                BaseDto updateResponse = await appData.UserTable.UpdateUserAsync(User);
                if(updateResponse.IsError)
				{
                    await DisplayError(updateResponse.MessageID);
					return isSaved;
                }

				// Only fields that differ are written to the shared LoggedUser.
				if(appData.LoggedUser.FirstName != User.FirstName)
				{
					appData.LoggedUser.FirstName = User.FirstName;
				}
                if (appData.LoggedUser.LastName != User.LastName)
                {
                    appData.LoggedUser.LastName = User.LastName;
                }
                if (appData.LoggedUser.Email != User.Email)
                {
                    appData.LoggedUser.Email = User.Email;
                }
                if (appData.LoggedUser.Phone != User.Phone)
                {
                    appData.LoggedUser.Phone = User.Phone;
                }

                // The preference is stored only after the server update reported no error.
                Preferences.Set("is_use_military_time", IsUseMilitaryTime);

                isSaved = true;
			}
            catch (NoNetworkConnectionException)
            {
				await DisplayError(AppResources.NoNetworkErrorMessage, AppResources.Error);
                return isSaved;
            }
            catch
			{
                await DisplayError("");
                return isSaved;
            }
            finally
			{
                loadingDialog.Hide();
                IsBusy = false;
			}

			return isSaved;
		}

		/// <summary>
		/// Every property change, including names not matched above, refreshes the form flag and
		/// the header button and sets HasChanges.
		/// </summary>
		private void OnUserPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if(args.PropertyName == nameof(User.FirstName))
			{
                OnPropertyChanged(nameof(IsFirstNameValid));
            }
			else if (args.PropertyName == nameof(User.LastName))
			{
                OnPropertyChanged(nameof(IsLastNameValid));
            }
			else if (args.PropertyName == nameof(User.Email))
			{
                OnPropertyChanged(nameof(IsEmailValid));
            }
			else if (args.PropertyName == nameof(User.Phone))
			{
                OnPropertyChanged(nameof(IsPhoneValid));
            }
            OnPropertyChanged(nameof(IsFormValid));
            UpdateHeaderActionButtonState(IsFormValid);
            HasChanges = true;
        }
    }
}
