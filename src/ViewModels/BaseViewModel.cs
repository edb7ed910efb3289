/*
 * Common base for view models: it implements INotifyPropertyChanged, holds the shared AppData and
 * IsBusy state, and shows error dialogs through the app's dialog service. Derived properties store
 * values through SetProperty, which raises PropertyChanged only on a real change. Error text comes
 * either from a server message ID looked up in APIMessages or from a generic message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using RapidServiceRequest.Common;
using RapidServiceRequest.Data;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Resx;
using RapidServiceRequest.Services;
using RapidServiceRequest.Views.Controls;

namespace RapidServiceRequest.ViewModels
{
	public class BaseViewModel : INotifyPropertyChanged
	{
		public BaseViewModel(AppData appData)
		{
			this.appData = appData;
		}

		protected AppData appData;

		private bool isBusy;
		public bool IsBusy
		{
			get => isBusy;
			set => SetProperty(ref isBusy, value);
		}

		private string title = string.Empty;
		public string Title
		{
			get => title;
			set => SetProperty(ref title, value);
		}

		/// <summary>
		/// Compares with EqualityComparer&lt;T&gt;.Default and returns false with no event when the
		/// values are equal. Otherwise it stores the value, runs onChanged, then raises
		/// PropertyChanged and returns true. CallerMemberName fills propertyName with the calling
		/// property's name.
		/// </summary>
		protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "",
			Action onChanged = null)
		{
			if (EqualityComparer<T>.Default.Equals(backingStore, value))
				return false;

			backingStore = value;
			onChanged?.Invoke();
			OnPropertyChanged(propertyName);
			return true;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Blank arguments fall back to the generic error title and text. A message ID replaces the
		/// text with the APIMessages entry; ResourceManager.GetString returns null when no entry
		/// has that name.
		/// </summary>
		protected MessageWithTitle GetErrorMessageWithTitle(string messageTitle = "", string messageID = "")
		{
			if (messageTitle.IsNullOrWhitespace()) messageTitle = AppResources.Error;
			var messageText = AppResources.CommonErrorMessage;
			if (!messageID.IsNullOrWhitespace())
			{
				messageText = APIMessages.ResourceManager.GetString(messageID);
			}

			return new MessageWithTitle(messageTitle, messageText);
		}

		/// <summary>
		/// A call with one string argument lands here and treats it as a message ID. The
		/// two-argument overload below takes literal text and title.
		/// </summary>
		protected virtual async Task DisplayError(string messageID = "")
		{
			await RSRApp.Instance.DialogService.ShowErrorDialogAsync(appData, GetErrorMessageWithTitle(messageID: messageID), "");
		}

		protected virtual async Task DisplayError(string message, string title)
		{
			await RSRApp.Instance.DialogService.ShowErrorDialogAsync(appData, new MessageWithTitle(title, message), "");
		}

	}
}
