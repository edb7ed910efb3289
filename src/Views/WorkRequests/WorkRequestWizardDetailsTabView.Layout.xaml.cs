/*
 * Registers converters, styles and field templates, then renders each bound Fields item through a
 * template selector in a scroll view.
 */
using RapidServiceRequest.ViewModels.WorkRequests;
using RapidServiceRequest.Views.Converters;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;

namespace RapidServiceRequest.Views.WorkRequests
{
	public partial class WorkRequestWizardDetailsTabView : RSRScreenContentView
	{
		/// <summary>
		/// Application.Current.Resources must already hold every color and size key looked up here.
		/// </summary>
		private void InitializeComponent()
		{
			object AppResource(string key) => Application.Current.Resources[key];

			Resources.Add("IsSelectedConvertor", new IsSelectedConvertor());
			Resources.Add("StringEmptyToNullConverter", new StringEmptyToNullConverter());
			Resources.Add("StringIsNotEmptyConverter", new StringIsNotEmptyConverter());
			Resources.Add("RadTimePickerValueToDateTimeConverter", new RadTimePickerValueToDateTimeConverter());
			Resources.Add("iOSRadioButtonSpacingConverter", new iOSRadioButtonSpacingConverter());

			Resources.Add("ObjectHasValueToTextColorConverter", new ObjectHasValueToTextColorConverter
			{
				HasValueColor = (Color)AppResource("TextColor"),
				NoValueColor = (Color)AppResource("DisabledColor")
			});

			Resources.Add("BooleanToColorConverter", new BooleanToColorConverter
			{
				FalseColor = (Color)AppResource("AppPrimaryColor"),
				TrueColor = (Color)AppResource("ErrorColor")
			});

			Resources.Add("FieldStateToBorderColorConverter", new FieldStateToColorConverter
			{
				DisabledColor = (Color)AppResource("DisabledColor"),
				EnabledColor = (Color)AppResource("AppPrimaryColor"),
				ErrorColor = (Color)AppResource("ErrorColor")
			});

			Resources.Add("FieldStateToTextColorConverter", new FieldStateToColorConverter
			{
				DisabledColor = (Color)AppResource("DisabledColor"),
				EnabledColor = (Color)AppResource("TextColor"),
				ErrorColor = (Color)AppResource("TextColor")
			});

			var fieldDisplayContainer = new Style(typeof(StackLayout));
			fieldDisplayContainer.Setters.Add(new Setter { Property = StackLayout.OrientationProperty, Value = StackOrientation.Vertical });
			fieldDisplayContainer.Setters.Add(new Setter { Property = StackLayout.SpacingProperty, Value = 0d });
			fieldDisplayContainer.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(8d, 0d, 8d, 0d) });
			fieldDisplayContainer.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White });
			Resources.Add("FieldDisplayContainer", fieldDisplayContainer);

			var wizardBorder = new Style(typeof(RadBorder));
			wizardBorder.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White });
			wizardBorder.Setters.Add(new Setter { Property = RadBorder.BorderThicknessProperty, Value = new Thickness(1d) });
			wizardBorder.Setters.Add(new Setter { Property = RadBorder.CornerRadiusProperty, Value = new Thickness(4d) });
			wizardBorder.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
			wizardBorder.Setters.Add(new Setter { Property = RadBorder.BorderColorProperty, Value = AppResource("AppPrimaryColor") });
			wizardBorder.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(0d) });
			Resources.Add("WizardBorder", wizardBorder);

			var dateTimePlaceholderStyle = new Style(typeof(Label));
			dateTimePlaceholderStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = AppResource("EntryHeight") });
			dateTimePlaceholderStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = AppResource("MediumFontText") });
			dateTimePlaceholderStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
			dateTimePlaceholderStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(6d, 0d, 6d, 0d) });
			dateTimePlaceholderStyle.Setters.Add(new Setter { Property = Label.PaddingProperty, Value = new Thickness(0d) });
			dateTimePlaceholderStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = AppResource("DisabledColor") });
			Resources.Add("DateTimePlaceholderStyle", dateTimePlaceholderStyle);

			var dateTimeDisplayStyle = new Style(typeof(Label));
			dateTimeDisplayStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = AppResource("EntryHeight") });
			dateTimeDisplayStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = AppResource("MediumFontText") });
			dateTimeDisplayStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
			dateTimeDisplayStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = AppResource("TextColor") });
			dateTimeDisplayStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(6d, 0d, 6d, 0d) });
			dateTimeDisplayStyle.Setters.Add(new Setter { Property = Label.PaddingProperty, Value = new Thickness(0d) });
			Resources.Add("DateTimeDisplayStyle", dateTimeDisplayStyle);

			var gridStyle = new Style(typeof(Grid));
			gridStyle.Setters.Add(new Setter { Property = Grid.RowSpacingProperty, Value = 0d });
			gridStyle.Setters.Add(new Setter { Property = Grid.ColumnSpacingProperty, Value = 0d });
			Resources.Add(gridStyle);

			var listSelectionTemplate = new DataTemplate(LoadListSelectionTemplate);
			Resources.Add("ListSelectionTemplate", listSelectionTemplate);
			var datePickerTemplate = new DataTemplate(LoadDatePickerTemplate);
			Resources.Add("DatePickerTemplate", datePickerTemplate);
			var timePickerTemplate = new DataTemplate(LoadTimePickerTemplate);
			Resources.Add("TimePickerTemplate", timePickerTemplate);
			var switchTemplate = new DataTemplate(LoadSwitchTemplate);
			Resources.Add("SwitchTemplate", switchTemplate);
			var entryInputTemplate = new DataTemplate(LoadEntryInputTemplate);
			Resources.Add("EntryInputTemplate", entryInputTemplate);
			var optionGroupTemplate = new DataTemplate(LoadOptionGroupTemplate);
			Resources.Add("OptionGroupTemplate", optionGroupTemplate);
			var labelTemplate = new DataTemplate(LoadLabelTemplate);
			Resources.Add("LabelTemplate", labelTemplate);

			var fieldTemplateSelector = new WorkRequesFieldEditorsTemplateSelector
			{
				DatePickerTemplate = datePickerTemplate,
				EntryInputTemplate = entryInputTemplate,
				LabelTemplate = labelTemplate,
				ListSelectionTemplate = listSelectionTemplate,
				OptionGroupTemplate = optionGroupTemplate,
				SwitchTemplate = switchTemplate,
				TimePickerTemplate = timePickerTemplate
			};
			Resources.Add("FieldTemplateSelector", fieldTemplateSelector);

			var fieldsLayout = new StackLayout
			{
				Padding = new Thickness(0d, 16d, 0d, 16d),
				Orientation = StackOrientation.Vertical,
				Spacing = 16d
			};
			BindableLayout.SetItemTemplateSelector(fieldsLayout, fieldTemplateSelector);
			fieldsLayout.SetBinding(BindableLayout.ItemsSourceProperty, "Fields");

			Content = new ScrollView { Content = fieldsLayout };
		}
	}
}
