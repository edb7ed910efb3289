/*
 * Builds the tab header look for the auth page in code, and declares an attached Hint property for
 * entries. Each use of TabHeaderTemplate calls CreateTabHeaderContent, whose bindings read the
 * templated tab's Text and IsSelected.
 */
using System;
using RapidServiceRequest.Common;
using RapidServiceRequest.Data;
using RapidServiceRequest.Resx;
using RapidServiceRequest.ViewModels;
using RapidServiceRequest.Views.Controls;
using Telerik.XamarinForms.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.Auth
{
	public partial class AuthPage : RSRPage
	{
		/// <summary>
		/// Shared by all instances of the page. ControlTemplate calls the factory again for each
		/// templated control, so no view is shared between tabs.
		/// </summary>
		internal static readonly ControlTemplate TabHeaderTemplate = new ControlTemplate(CreateTabHeaderContent);

		/// <summary>
		/// async void because it is an event handler, and shows the sender's title and message with
		/// an OK button.
		/// </summary>
		private async void OnMessageReceived(object sender, MessageWithTitle arg)
			=> await DisplayAlert(arg.Title, arg.Message, AppResources.OkCapitalized);

		/// <summary>
		/// The indicator and the label sit in the same grid cell. The 2-unit white bar is pinned to
		/// the bottom beneath the centred text, and its visibility follows the tab's IsSelected.
		/// </summary>
		private static View CreateTabHeaderContent()
		{
			var container = new Grid
			{
				Margin = new Thickness(12, 0, 12, 0),
				HeightRequest = 40
			};

			var selectionIndicator = new BoxView
			{
				BackgroundColor = Color.White,
				HeightRequest = 2,
				VerticalOptions = LayoutOptions.End
			};
			selectionIndicator.SetBinding(VisualElement.IsVisibleProperty,
				new Binding("IsSelected", source: RelativeBindingSource.TemplatedParent));
			container.Children.Add(selectionIndicator);

			var headerLabel = new Label
			{
				FontSize = 15,
				HorizontalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Start,
				TextColor = Color.White,
				VerticalOptions = LayoutOptions.Center
			};
			// RelativeBindingSource.TemplatedParent makes both bindings read from the control
			// using this template, not from the page's BindingContext.
			headerLabel.SetBinding(Label.TextProperty,
				new Binding("Text", source: RelativeBindingSource.TemplatedParent));
			container.Children.Add(headerLabel);

			return container;
		}
	}

	/// <summary>
	/// Attached property pair: XAML sets it as AuthRadEntry.Hint on any BindableObject, and GetHint
	/// and SetHint read and write it through HintProperty.
	/// </summary>
	public static class AuthRadEntry
	{
		public static string GetHint(BindableObject target)
		{
			return (string)target.GetValue(HintProperty);
		}

		public static void SetHint(BindableObject target, string value)
		{
			target.SetValue(HintProperty, value);
		}

		/// <summary>
		/// The default is null, so GetHint returns null on targets where Hint was never set.
		/// </summary>
		public static readonly BindableProperty HintProperty = BindableProperty.CreateAttached(
			"Hint", typeof(string), typeof(AuthRadEntry), default(string));
	}
}
