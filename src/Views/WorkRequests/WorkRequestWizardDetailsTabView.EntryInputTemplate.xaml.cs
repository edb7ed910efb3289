/*
 * Builds the data template for a single text-entry row of the work request wizard's details tab.
 * Each row is a two-column grid: a tappable icon on the left, and on the right a bordered entry
 * with a tooltip overlay and a label laid over it, with an error line underneath. Every value,
 * command and visibility flag comes from bindings, so each instance follows whatever object
 * becomes its binding context. Shared styles and colours are read from application and template
 * resources while each instance is built.
 */
using Telerik.XamarinForms.Input;
using Xamarin.Forms;

namespace RapidServiceRequest.Views.WorkRequests
{
    public partial class WorkRequestWizardDetailsTabView : RSRScreenContentView
    {
        private DataTemplate LoadDataTemplate()
        {
            // The lambda runs once per instantiation, so every row gets its own controls. A
            // missing resource key or a resource of the wrong type fails at that point rather than
            // when the template is defined.
            DataTemplate dataTemplate = new DataTemplate(() =>
            {
                // Row 0 is sized to the icon and field and row 1 to the error text. Column 0 is a
                // fixed 50 units for the icon, and column 1 takes the remaining width.
                var parentGrid = new Grid
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 0,
                        Margin = new Thickness(0, 0, 16, 0),
                        RowDefinitions =
                        {
                            new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
                            new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)}
                        },
                        ColumnDefinitions =
                        {
                            new ColumnDefinition {Width = new GridLength(50, GridUnitType.Absolute)},
                            new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                        }
                    };
                // Binding paths here and below resolve against the binding context of the created
                // root, which child views inherit.
                parentGrid.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");

                var iconLabel = new Label()
                {
                    StyleId = "IconLabel",
                    HorizontalOptions = LayoutOptions.Center,
                    Style = (Style) Application.Current.Resources["IconLabel"],
                    TextColor = (Color) Application.Current.Resources["AppPrimaryColor"],
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                };
                iconLabel.SetBinding(Label.PaddingProperty, "IconPadding");
                iconLabel.SetBinding(Label.FontFamilyProperty, "IconFont");
                iconLabel.SetBinding(Label.FontSizeProperty, "IconSize");
                iconLabel.SetBinding(Label.TextProperty, "Icon");

                var iconTapGesture = new TapGestureRecognizer();
                // No command parameter is bound, so IconTappedCommand is invoked without one.
                iconTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "IconTappedCommand");
                iconLabel.GestureRecognizers.Add(iconTapGesture);

                parentGrid.Children.Add(iconLabel);
                // No row is set, so the icon stays in row 0, beside the field.
                Grid.SetColumn(iconLabel, 0);

                // This grid defines no rows or columns. The border and the field label added to it
                // share one cell and overlap, and the label is drawn on top because it is added
                // last.
                var fieldContainerGrid = new Grid();
                parentGrid.Children.Add(fieldContainerGrid);
                Grid.SetColumn(fieldContainerGrid, 1);

                var radBorder = new Telerik.XamarinForms.Primitives.RadBorder
                {
                    StyleId = "Container",
                    Style = (Style)FindTemplateResource("WizardBorder")
                };
                // The border colour is not fixed; it changes with FieldState through the converter
                // found in the template resources.
                radBorder.SetBinding(Telerik.XamarinForms.Primitives.RadBorder.BorderColorProperty,
                    new Binding("FieldState",
                        converter: (IValueConverter) FindTemplateResource("FieldStateToBorderColorConverter")));

                var entry = new RadEntry
                {
                    FontSize = (double) Application.Current.Resources["MediumFontText"],
                    Style = (Style) Application.Current.Resources["EntryBaseStyle"],
                    TextColor = (Color) Application.Current.Resources["TextColor"]
                };
                // When IsActive is false the entry cannot be edited, but it still shows its bound
                // text.
                entry.SetBinding(VisualElement.IsEnabledProperty, "IsActive");
                entry.SetBinding(RadEntry.KeyboardProperty, "Keyboard");
                entry.SetBinding(RadEntry.TextProperty,
                    new Binding("Value", converter: (IValueConverter) FindTemplateResource("StringEmptyToNullConverter")));
                entry.SetBinding(RadEntry.WatermarkTextProperty, "WatermarkText");

                var wizardInputLayout = new StackLayout
                {
                    Style = (Style) FindTemplateResource("FieldDisplayContainer"),
                    Children = { entry }
                };

                var tooltipLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.Center
                };
                tooltipLabel.SetBinding(Label.TextProperty, "TooltipText");

                var tooltipTapGesture = new TapGestureRecognizer();
                // This recognizer goes on the overlay grid, not on the label, so a tap anywhere on
                // the coloured overlay runs TooltipTappedCommand.
                tooltipTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "TooltipTappedCommand");

                var wizardInputLayoutGrid = new Grid
                {
                    Padding = new Thickness(8, 0, 8, 0),
                    BackgroundColor = (Color) Application.Current.Resources["AppPrimaryColor"],
                    GestureRecognizers =
                    {
                        tooltipTapGesture
                    },
                    Children = {
                        tooltipLabel
                    }
                };
                wizardInputLayoutGrid.SetBinding(VisualElement.IsVisibleProperty, "IsTooltipOpen");

                // Both children occupy one cell, and the tooltip grid is added second. While
                // IsTooltipOpen is true it therefore covers the entry.
                radBorder.Content = new Grid
                {
                    Children = { wizardInputLayout, wizardInputLayoutGrid }
                };

                fieldContainerGrid.Children.Add(radBorder);

                var fieldLabel = new Label
                {
                    Style = (Style) Application.Current.Resources["FieldLabelStyle"]
                };
                fieldLabel.SetBinding(VisualElement.IsVisibleProperty, "DisplayLabel");
                // The label shows the same text as the entry's watermark. DisplayLabel decides
                // whether it appears.
                fieldLabel.SetBinding(Label.TextProperty, "WatermarkText");

                fieldContainerGrid.Children.Add(fieldLabel);

                var fieldErrorLabel = new Label
                {
                    Style = (Style) Application.Current.Resources["ErrorMessageStyle"]
                };
                fieldErrorLabel.SetBinding(VisualElement.IsVisibleProperty, "DisplayError");
                fieldErrorLabel.SetBinding(Label.TextProperty, "ErrorMessage");

                parentGrid.Children.Add(fieldErrorLabel);
                // Placing the error in row 1, column 1 keeps it under the field and aligned with
                // it, not with the icon column.
                fieldErrorLabel.SetValue(Grid.RowProperty, 1);
                fieldErrorLabel.SetValue(Grid.ColumnProperty, 1);

                return parentGrid;
            });

            // Nothing is built here; controls are created only when the template is instantiated.
            return dataTemplate;
        }
    }
}
