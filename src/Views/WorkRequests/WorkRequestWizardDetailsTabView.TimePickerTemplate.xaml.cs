/*
 * Builds the visual tree for one time-entry field in code: a two-column, two-row grid with a
 * tappable icon in a fixed 50-unit left column, a bordered time picker with an optional tooltip
 * strip and floating label on the right, and an error line under the field. All changing state
 * comes from bindings by property path, so the BindingContext must expose the named properties and
 * commands (IsVisible, Icon, Value, FieldState, WatermarkText, TooltipText, ErrorMessage,
 * IconTappedCommand, TooltipTappedCommand and others). Styles and converters come from
 * Application.Current.Resources or from root.FindTemplateResource, and each lookup is cast
 * directly to the type it is used as.
 */
using RapidServiceRequest.ViewModels.WorkRequests;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.WorkRequests
{
	public partial class WorkRequestWizardDetailsTabView : RSRScreenContentView
	{
		private sealed partial class TimeFieldTemplate
		{
			/// <summary>
			/// Each call creates a new set of controls, so no element is shared between items that
			/// use this template.
			/// </summary>
			internal object LoadDataTemplate()
			{
                Grid container = new Grid
                {
                    Margin = new Thickness(0, 0, 16, 0),
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(50) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    },
                    RowDefinitions = {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };
                // Binding visibility on the outer grid hides the icon, the field and the error
                // line together.
                container.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible"));

                Label IconLabel = new Label
                {
                    StyleId = "IconLabel"
                };

                RadBorder Container = new RadBorder
                {
                    StyleId = "Container"
                };

                // Registering the two elements in a scope on the outer grid lets lookups by name
                // within this tree find them; the names match their StyleId values.
                NameScope nameScope = new NameScope();
                NameScope.SetNameScope(container, nameScope);
                ((INameScope)nameScope).RegisterName("IconLabel", IconLabel);
                ((INameScope)nameScope).RegisterName("Container", Container);

                IconLabel.SetBinding(Label.PaddingProperty, new Binding("IconPadding"));
                IconLabel.SetBinding(Label.FontFamilyProperty, new Binding("IconFont"));
                IconLabel.SetBinding(Label.FontSizeProperty, new Binding("IconSize"));
                IconLabel.HorizontalOptions = LayoutOptions.Center;
                // The style is applied after the bindings above, but locally set values and
                // bindings take precedence over style setters, so the bound padding, font and size
                // still win.
                IconLabel.Style = (Style)Application.Current.Resources["IconLabel"];
                IconLabel.SetBinding(Label.TextProperty, new Binding("Icon"));
                IconLabel.TextColor = (Color)Application.Current.Resources["AppPrimaryColor"];
                IconLabel.VerticalOptions = LayoutOptions.Center;
                IconLabel.VerticalTextAlignment = TextAlignment.Center;

                TapGestureRecognizer iconTap = new TapGestureRecognizer();
                iconTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("IconTappedCommand"));
                IconLabel.GestureRecognizers.Add(iconTap);

                container.Children.Add(IconLabel, 0, 0);

                Grid fieldGrid = new Grid();

                // The border colour comes from FieldState through the converter, so validation
                // state shows as the border colour.
                Container.SetBinding(RadBorder.BorderColorProperty, new Binding("FieldState", converter: (IValueConverter)root.FindTemplateResource("FieldStateToBorderColorConverter")));
                Container.Style = (Style)root.FindTemplateResource("WizardBorder");

                // Picker and tooltip share this single-cell grid; the tooltip is added later, so
                // when visible it is drawn over the picker.
                Grid borderContent = new Grid();

                StackLayout pickerLayout = new StackLayout
                {
                    Style = (Style)root.FindTemplateResource("FieldDisplayContainer")
                };

                // "t" is the .NET short-time pattern and follows the current culture, for example
                // 2:30 PM in en-US or 14:30 in de-DE, for both the display and the spinner.
                RadTimePicker timePicker = new RadTimePicker
                {
                    AreSpinnerHeadersVisible = true,
                    DisplayLabelStyle = (Style)root.FindTemplateResource("DateTimeDisplayStyle"),
                    DisplayStringFormat = "t",
                    PlaceholderLabelStyle = (Style)root.FindTemplateResource("DateTimePlaceholderStyle"),
                    SpinnerFormat = "t"
                };
                // IsActive turns input on or off without hiding the field.
                timePicker.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsActive"));
                timePicker.SetBinding(RadPickerBase.PlaceholderProperty, new Binding("WatermarkText"));
                // Value passes through the converter to become the picker's Time, and back the
                // other way for a two-way Time binding.
                timePicker.SetBinding(RadTimePicker.TimeProperty, new Binding("Value", converter: (IValueConverter)root.FindTemplateResource("RadTimePickerValueToDateTimeConverter")));

                // The popup header repeats the same WatermarkText used for the placeholder and the
                // floating label.
                PickerPopupSelectorSettings selectorSettings = new PickerPopupSelectorSettings();
                selectorSettings.SetBinding(PickerPopupSelectorSettings.HeaderLabelTextProperty, new Binding("WatermarkText"));
                timePicker.SelectorSettings = selectorSettings;

                pickerLayout.Children.Add(timePicker);
                borderContent.Children.Add(pickerLayout);

                Grid tooltipGrid = new Grid
                {
                    Padding = new Thickness(8, 0, 8, 0),
                    BackgroundColor = (Color)Application.Current.Resources["AppPrimaryColor"]
                };
                // While IsTooltipOpen is true the strip covers the picker, and taps on it run
                // TooltipTappedCommand rather than opening the picker.
                tooltipGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsTooltipOpen"));

                TapGestureRecognizer tooltipTap = new TapGestureRecognizer();
                tooltipTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("TooltipTappedCommand"));
                tooltipGrid.GestureRecognizers.Add(tooltipTap);

                Label tooltipLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.Center
                };
                tooltipLabel.SetBinding(Label.TextProperty, new Binding("TooltipText"));

                tooltipGrid.Children.Add(tooltipLabel);
                borderContent.Children.Add(tooltipGrid);

                Container.Content = borderContent;
                // The field label is added after the border in the same cell, so it draws on top
                // of the border.
                fieldGrid.Children.Add(Container);

                Label fieldLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["FieldLabelStyle"]
                };
                fieldLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplayLabel"));
                fieldLabel.SetBinding(Label.TextProperty, new Binding("WatermarkText"));

                fieldGrid.Children.Add(fieldLabel);
                container.Children.Add(fieldGrid, 1, 0);

                Label errorLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["ErrorMessageStyle"]
                };
                errorLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplayError"));
                errorLabel.SetBinding(Label.TextProperty, new Binding("ErrorMessage"));

                // Row 1, column 1 puts the error under the field and leaves the icon column empty;
                // the row is Auto height, so it shrinks when the error is hidden.
                container.Children.Add(errorLabel, 1, 1);

                return container;
			}
		}
	}
}
