/*
 * Builds, in code rather than XAML, the template for one selection-style field row in the wizard's
 * details tab: an icon column beside the field's selection values, a tooltip drawn over them, and
 * an error line underneath. Every element binds to property names on the row's binding context, so
 * that context must expose IsVisible, Icon, UiSetting.SelectionValues, IsTooltipOpen, ErrorMessage
 * and the related commands. Colors and styles come from FindStaticResource, which checks this
 * view's resources before the application's.
 */
using RapidServiceRequest.Models;
using RapidServiceRequest.ViewModels.WorkRequests;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.WorkRequests
{
    public partial class WorkRequestWizardDetailsTabView : RSRScreenContentView
    {
        private DataTemplate CreateSelectionFieldTemplate()
        {
            // The factory lambda runs once per realized item, so each row gets its own controls
            // and gesture recognizers rather than shared instances.
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.Margin = new Thickness(0, 0, 16, 0);
                grid.ColumnSpacing = 0;
                // Hiding the root grid hides the whole row, including its error line.
                grid.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");
                grid.RowSpacing = 0;
                // The fixed 50-unit first column holds the icon, and the star column gives the
                // values, tooltip and error text the remaining width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var iconLabel = new Label { StyleId = "IconLabel" };
                Grid.SetColumn(iconLabel, 0);
                iconLabel.SetBinding(Label.PaddingProperty, "IconPadding");
                iconLabel.SetBinding(Label.FontFamilyProperty, "IconFont");
                iconLabel.SetBinding(Label.FontSizeProperty, "IconSize");
                iconLabel.HorizontalOptions = LayoutOptions.Center;
                iconLabel.Style = FindStaticResource<Style>("IconLabel");
                iconLabel.SetBinding(Label.TextProperty, "Icon");
                iconLabel.TextColor = FindStaticResource<Color>("AppPrimaryColor");
                iconLabel.VerticalOptions = LayoutOptions.Center;
                iconLabel.VerticalTextAlignment = TextAlignment.Center;
                var iconTap = new TapGestureRecognizer();
                // The command is bound rather than assigned, so each row's tap resolves against
                // that row's own binding context.
                iconTap.SetBinding(TapGestureRecognizer.CommandProperty, "IconTappedCommand");
                iconLabel.GestureRecognizers.Add(iconTap);
                grid.Children.Add(iconLabel);

                // contentGrid has no row or column definitions, so the values and the tooltip
                // share one cell, and the tooltip, added later, draws over the values whenever
                // IsTooltipOpen is true.
                var contentGrid = new Grid();
                Grid.SetColumn(contentGrid, 1);

                var selectionValues = new StackLayout();
                selectionValues.SetBinding(BindableLayout.ItemsSourceProperty, "UiSetting.SelectionValues");
                selectionValues.HorizontalOptions = LayoutOptions.FillAndExpand;
                selectionValues.Orientation = StackOrientation.Horizontal;
                // Each entry of SelectionValues is rendered with CreateSelectionValueTemplate,
                // laid out side by side.
                BindableLayout.SetItemTemplate(selectionValues, CreateSelectionValueTemplate());
                contentGrid.Children.Add(selectionValues);

                var tooltipBorder = new RadBorder();
                tooltipBorder.Padding = new Thickness(8);
                tooltipBorder.BackgroundColor = FindStaticResource<Color>("AppPrimaryColor");
                tooltipBorder.SetBinding(VisualElement.IsVisibleProperty, "IsTooltipOpen");
                tooltipBorder.Style = FindStaticResource<Style>("WizardBorder");
                var tooltipTap = new TapGestureRecognizer();
                tooltipTap.SetBinding(TapGestureRecognizer.CommandProperty, "TooltipTappedCommand");
                tooltipBorder.GestureRecognizers.Add(tooltipTap);

                var tooltipLabel = new Label();
                tooltipLabel.HorizontalOptions = LayoutOptions.Start;
                tooltipLabel.LineBreakMode = LineBreakMode.WordWrap;
                tooltipLabel.SetBinding(Label.TextProperty, "TooltipText");
                tooltipLabel.TextColor = Color.White;
                tooltipLabel.VerticalOptions = LayoutOptions.Center;
                tooltipBorder.Content = tooltipLabel;
                contentGrid.Children.Add(tooltipBorder);

                grid.Children.Add(contentGrid);

                var errorLabel = new Label();
                // Row 1, column 1 puts the error under the content and aligned with it, leaving
                // the icon column empty.
                Grid.SetRow(errorLabel, 1);
                Grid.SetColumn(errorLabel, 1);
                errorLabel.SetBinding(VisualElement.IsVisibleProperty, "DisplayError");
                errorLabel.Style = FindStaticResource<Style>("ErrorMessageStyle");
                errorLabel.SetBinding(Label.TextProperty, "ErrorMessage");
                grid.Children.Add(errorLabel);

                return grid;
            });
        }

        /// <summary>
        /// Tries the view's Resources first, then Application.Current.Resources. A key missing from
        /// both, or a value that is not a T, ends in an exception rather than a default.
        /// </summary>
        private T FindStaticResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }
    }
}
