/*
 * Supplies the loaders that turn each field kind of the details tab into a row view. Four of them
 * hand the work to nested builder classes and pass this view in. Two call CreateContent on a
 * template returned by another member. The Switch row is assembled here from a grid. Every binding
 * in that row resolves against the row's BindingContext, the field item, which must expose Icon,
 * Value, IsActive, TooltipText, ErrorMessage and the other names bound below.
 */
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;

namespace RapidServiceRequest.Views.WorkRequests
{
    /// <summary>
    /// Joins the field row builders of the other parts to the seven templates InitializeComponent
    /// registers. The nested builders get this view as their parent, so their resource lookups see
    /// the view's own Resources before the application's.
    /// </summary>
    public partial class WorkRequestWizardDetailsTabView : RSRScreenContentView
    {
        private object LoadListSelectionTemplate() => new DetailsFieldTemplate { parentValues = new object[] { this } }.LoadDataTemplate();

        private object LoadDatePickerTemplate() => new DateFieldTemplate { parentValues = new object[] { this } }.LoadDataTemplate();

        /// <summary>
        /// The time builder gets the view through a typed root field rather than through the
        /// parentValues array the other three builders take.
        /// </summary>
        private object LoadTimePickerTemplate() => new TimeFieldTemplate { root = this }.LoadDataTemplate();

        private object LoadEntryInputTemplate() => LoadDataTemplate().CreateContent();

        private object LoadOptionGroupTemplate() => CreateSelectionFieldTemplate().CreateContent();

        private object LoadLabelTemplate() => new LabelFieldTemplate { parentValues = new object[] { this } }.LoadDataTemplate();

        /// <summary>
        /// The method group becomes the DataTemplate's factory, so CreateFieldOptionTemplateContent
        /// runs once for every item the template is applied to.
        /// </summary>
        private DataTemplate CreateSelectionValueTemplate() => new DataTemplate(CreateFieldOptionTemplateContent);

        /// <summary>
        /// Builds the row of a Switch field: the icon in column 0, the switch with its label and
        /// the tooltip over them in column 1, the error message beneath in row 1.
        /// </summary>
        private object LoadSwitchTemplate()
        {
            // Zero spacing and a fixed 50-unit icon column keep the switch at the same indent in
            // every row; the 16-unit right margin keeps the content clear of the right edge.
            var grid = new Grid
            {
                Margin = new Thickness(0, 0, 16, 0),
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            // Hiding the grid hides the whole row, error line included, when the field's IsVisible
            // is false.
            grid.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");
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
            // This style is set after the bindings, yet the bound padding, font and size still
            // win, since a value from a binding outranks a style setter; the local TextColor below
            // outranks it too.
            iconLabel.Style = FindStaticResource<Style>("IconLabel");
            iconLabel.SetBinding(Label.TextProperty, "Icon");
            iconLabel.TextColor = FindStaticResource<Color>("AppPrimaryColor");
            iconLabel.VerticalOptions = LayoutOptions.Center;
            iconLabel.VerticalTextAlignment = TextAlignment.Center;
            // Only the icon carries IconTappedCommand; taps on the switch or its label do not run
            // it.
            var iconTap = new TapGestureRecognizer();
            iconTap.SetBinding(TapGestureRecognizer.CommandProperty, "IconTappedCommand");
            iconLabel.GestureRecognizers.Add(iconTap);
            grid.Children.Add(iconLabel);

            var contentGrid = new Grid();
            // The switch stack and the tooltip both land in the single cell of contentGrid. The
            // tooltip, added later, is drawn over the switch and its label while IsTooltipOpen is
            // true.
            Grid.SetColumn(contentGrid, 1);

            var switchStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center
            };
            var switchControl = new Switch { StyleId = "SwitchControl", VerticalOptions = LayoutOptions.Center };
            switchControl.SetBinding(VisualElement.IsEnabledProperty, "IsActive");
            // IsToggled binds two-way by default, so flipping the switch writes back to Value.
            // With IsActive false, the switch is disabled but still shows Value.
            switchControl.SetBinding(Switch.IsToggledProperty, "Value");
            switchStack.Children.Add(switchControl);
            var labelControl = new Label
            {
                StyleId = "LabelControl",
                FontSize = FindStaticResource<double>("MediumFontText"),
                TextColor = FindStaticResource<Color>("TextColor"),
                VerticalOptions = LayoutOptions.Center
            };
            labelControl.SetBinding(Label.TextProperty, "WatermarkText");
            switchStack.Children.Add(labelControl);
            contentGrid.Children.Add(switchStack);

            var tooltipBorder = new RadBorder
            {
                Padding = new Thickness(8),
                BackgroundColor = FindStaticResource<Color>("AppPrimaryColor")
            };
            tooltipBorder.SetBinding(VisualElement.IsVisibleProperty, "IsTooltipOpen");
            tooltipBorder.Style = FindStaticResource<Style>("WizardBorder");
            var tooltipTap = new TapGestureRecognizer();
            // Tapping the open tooltip runs TooltipTappedCommand on the field item.
            tooltipTap.SetBinding(TapGestureRecognizer.CommandProperty, "TooltipTappedCommand");
            tooltipBorder.GestureRecognizers.Add(tooltipTap);
            var tooltipLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };
            tooltipLabel.SetBinding(Label.TextProperty, "TooltipText");
            tooltipBorder.Content = tooltipLabel;
            contentGrid.Children.Add(tooltipBorder);

            grid.Children.Add(contentGrid);

            var errorLabel = new Label();
            Grid.SetRow(errorLabel, 1);
            Grid.SetColumn(errorLabel, 1);
            // Row 1, column 1 puts the message under the switch, aligned with it rather than with
            // the icon; it shows only while DisplayError is true.
            errorLabel.SetBinding(VisualElement.IsVisibleProperty, "DisplayError");
            errorLabel.Style = FindStaticResource<Style>("ErrorMessageStyle");
            errorLabel.SetBinding(Label.TextProperty, "ErrorMessage");
            grid.Children.Add(errorLabel);

            return grid;
        }

        private sealed partial class DetailsFieldTemplate
        {
            /// <summary>
            /// Set by the loader, with this view as the only element, before LoadDataTemplate runs.
            /// </summary>
            internal object[] parentValues;
        }

        private sealed partial class DateFieldTemplate
        {
            internal object[] parentValues;
        }

        private sealed partial class LabelFieldTemplate
        {
            internal object[] parentValues;
        }

        private sealed partial class TimeFieldTemplate
        {
            /// <summary>
            /// Set by LoadTimePickerTemplate to this view before the template loads.
            /// </summary>
            internal WorkRequestWizardDetailsTabView root;
        }
    }
}
