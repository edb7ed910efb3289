/*
 * Builds, in code, the view shown for one option of a field option group: a radio button inside a
 * horizontal stack layout. The button binds partly to the option set as its binding context and
 * partly to the nearest ancestor WorkRequestFieldOptionGroup, reached through a relative binding
 * source. Converters are found by key, searching from this view up through its parents and then
 * the application resources.
 */
using RapidServiceRequest.ViewModels.WorkRequests;
using RapidServiceRequest.Views.Controls;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.WorkRequests
{
    public partial class WorkRequestWizardDetailsTabView : RSRScreenContentView
    {
        private View CreateFieldOptionTemplateContent()
        {
            RSRRadioButton radioButton = new RSRRadioButton();

            radioButton.SetBinding(RadioButton.ContentProperty,
                new Binding("Value", converter: (IValueConverter)FindTemplateResource("iOSRadioButtonSpacingConverter")));
            radioButton.SetBinding(RSRRadioButton.CommandProperty,
                new Binding("OptionCommand", source: FindFieldOptionGroup()));
            // The command receives the option bound to this button as its parameter.
            radioButton.SetBinding(RSRRadioButton.CommandParameterProperty, new Binding("."));
            // Radio buttons that share the group's UiSetting.Name as their GroupName are mutually
            // exclusive.
            radioButton.SetBinding(RadioButton.GroupNameProperty,
                new Binding("UiSetting.Name", source: FindFieldOptionGroup()));
            radioButton.HorizontalOptions = LayoutOptions.Start;
            radioButton.VerticalOptions = LayoutOptions.Center;

            // The converter derives the checked state from the group's ValueObject and this
            // option. The binding is OneWay, so a tap changes selection only through the command,
            // not by writing back.
            MultiBinding isChecked = new MultiBinding
            {
                Converter = (IMultiValueConverter)FindTemplateResource("IsSelectedConvertor"),
                Mode = BindingMode.OneWay
            };
            isChecked.Bindings.Add(new Binding("ValueObject", source: FindFieldOptionGroup()));
            isChecked.Bindings.Add(new Binding("."));
            radioButton.SetBinding(RadioButton.IsCheckedProperty, isChecked);

            StackLayout layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            layout.Children.Add(radioButton);
            return layout;
        }

        /// <summary>
        /// Each call creates a new relative source, which is resolved at binding time against the
        /// nearest WorkRequestFieldOptionGroup above the bound element.
        /// </summary>
        private static RelativeBindingSource FindFieldOptionGroup()
        {
            RelativeSourceExtension relativeSource = new RelativeSourceExtension
            {
                AncestorType = typeof(WorkRequestFieldOptionGroup)
            };
            return ((IMarkupExtension<RelativeBindingSource>)relativeSource).ProvideValue(null);
        }

        private object FindTemplateResource(string key)
        {
            // The first element whose resources hold the key wins, so a definition nearer this
            // view overrides one further out.
            for (Element element = this; element != null; element = element.Parent)
            {
                if (element is VisualElement visual && visual.Resources != null && visual.Resources.TryGetValue(key, out object value))
                {
                    return value;
                }
            }
            // Gives null when neither the element chain nor the current application defines the
            // key, or when there is no current application.
            object applicationValue = null;
            Application.Current?.Resources?.TryGetValue(key, out applicationValue);
            return applicationValue;
        }
    }
}
