/*
 * Builds in code the visual tree for one detail field of the work request wizard, and looks up its
 * styles, converters, colors and sizes by key. LoadDataTemplate makes a grid with two columns and
 * two rows. A tappable icon sits in a 50-unit column, and the star column holds a bordered preview
 * with an overlaid tooltip, a watermark label, and an error label in the second row. Every
 * changing value comes from bindings on the item's binding context, so the tree itself holds no
 * field-specific data. FindResource searches parentValues first, then the application's resources,
 * and throws when neither has the key.
 */
using System.Collections.Generic;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RapidServiceRequest.Views.WorkRequests
{
    public partial class WorkRequestWizardDetailsTabView : RSRScreenContentView
    {
        private sealed partial class DetailsFieldTemplate
        {
            #region Load
            /// <summary>
            /// Each call builds a new, separate tree and returns its root Grid. Because resources
            /// are resolved while the tree is built, a missing key throws KeyNotFoundException
            /// partway through construction.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var container = new Grid
                {
                    Margin = new Thickness(0, 0, 16, 0),
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(50) },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };
                // The item's IsVisible hides the icon, the field and the error message together.
                container.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible"));

                var iconLabel = new Label
                {
                    StyleId = "IconLabel",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(iconLabel, 0);
                iconLabel.SetBinding(Label.PaddingProperty, new Binding("IconPadding"));
                iconLabel.SetBinding(Label.FontFamilyProperty, new Binding("IconFont"));
                iconLabel.SetBinding(Label.FontSizeProperty, new Binding("IconSize"));
                // Padding, font family and font size are bound on the label itself, so they take
                // precedence over any setters for the same properties in the IconLabel style.
                iconLabel.Style = (Style)FindResource("IconLabel");
                iconLabel.SetBinding(Label.TextProperty, new Binding("Icon"));
                // The icon color is fixed from the resource, not bound, so it stays the same for
                // every field state.
                iconLabel.TextColor = (Color)FindResource("AppPrimaryColor");
                var iconTap = new TapGestureRecognizer();
                iconTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("IconTappedCommand"));
                iconLabel.GestureRecognizers.Add(iconTap);
                container.Children.Add(iconLabel);

                var fieldGrid = new Grid();
                Grid.SetColumn(fieldGrid, 1);

                var border = new RadBorder
                {
                    StyleId = "Container"
                };
                // The border color follows FieldState through the converter, which gives each
                // field a state-dependent outline.
                border.SetBinding(RadBorder.BorderColorProperty, new Binding("FieldState", converter: (IValueConverter)FindResource("FieldStateToBorderColorConverter")));
                border.Style = (Style)FindResource("WizardBorder");
                var borderTap = new TapGestureRecognizer();
                // A tap on the border runs TapCommand. The icon and the tooltip each have their
                // own command.
                borderTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("TapCommand"));
                border.GestureRecognizers.Add(borderTap);

                // The preview and the tooltip share this grid's single cell. The tooltip grid is
                // added later, so when IsTooltipOpen is true it draws over the preview.
                var borderContent = new Grid();

                var previewStack = new StackLayout
                {
                    Style = (Style)FindResource("FieldDisplayContainer")
                };

                var previewLabel = new Label
                {
                    FontSize = (double)FindResource("MediumFontText"),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 1
                };
                previewLabel.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsPreviewEnabled"));
                previewLabel.Style = (Style)FindResource("EntryStyledLabelBaseStyle");
                previewLabel.SetBinding(Label.TextProperty, new Binding("EditValuePreview"));
                // The color comes from Value, while the text comes from EditValuePreview. The
                // color therefore shows whether the underlying value is set, whatever the preview
                // text says.
                previewLabel.SetBinding(Label.TextColorProperty, new Binding("Value", converter: (IValueConverter)FindResource("ObjectHasValueToTextColorConverter")));
                previewStack.Children.Add(previewLabel);
                borderContent.Children.Add(previewStack);

                var tooltipGrid = new Grid
                {
                    Padding = new Thickness(8, 0, 8, 0),
                    BackgroundColor = (Color)FindResource("AppPrimaryColor")
                };
                tooltipGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsTooltipOpen"));
                var tooltipTap = new TapGestureRecognizer();
                tooltipTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("TooltipTappedCommand"));
                tooltipGrid.GestureRecognizers.Add(tooltipTap);

                var tooltipLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.Center
                };
                tooltipLabel.SetBinding(Label.TextProperty, new Binding("TooltipText"));
                tooltipGrid.Children.Add(tooltipLabel);
                borderContent.Children.Add(tooltipGrid);

                border.Content = borderContent;
                fieldGrid.Children.Add(border);

                // The watermark goes into the same cell of fieldGrid after the border, so it draws
                // on top of the border. Its placement comes from FieldLabelStyle.
                var watermarkLabel = new Label();
                watermarkLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplayLabel"));
                watermarkLabel.Style = (Style)FindResource("FieldLabelStyle");
                watermarkLabel.SetBinding(Label.TextProperty, new Binding("WatermarkText"));
                fieldGrid.Children.Add(watermarkLabel);

                container.Children.Add(fieldGrid);

                var errorLabel = new Label();
                // Column 1 keeps the error text under the field rather than under the icon column.
                Grid.SetRow(errorLabel, 1);
                Grid.SetColumn(errorLabel, 1);
                errorLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplayError"));
                errorLabel.Style = (Style)FindResource("ErrorMessageStyle");
                errorLabel.SetBinding(Label.TextProperty, new Binding("ErrorMessage"));
                container.Children.Add(errorLabel);

                // The names are registered on the container's own scope and match the StyleIds.
                // This lets name lookups from the root reach the icon label and the border.
                var nameScope = new NameScope();
                NameScope.SetNameScope(container, nameScope);
                ((INameScope)nameScope).RegisterName("IconLabel", iconLabel);
                ((INameScope)nameScope).RegisterName("Container", border);

                return container;
            }
            #endregion

            private object FindResource(string key)
            {
                // When parentValues is null, the search goes straight to application resources.
                // Otherwise the first parent holding the key wins, in enumeration order.
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        // Only VisualElement entries are searched. Any other entry is passed over.
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }

                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;

                // This is reached only when the key is in neither a parent's resources nor the
                // application's resources.
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
