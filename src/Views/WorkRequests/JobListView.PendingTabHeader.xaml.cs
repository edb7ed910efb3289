/*
 * Builds in code the header for one tab of the job list: a two-row grid with a localized title and
 * a counter on top and two indicator bars below. The counter binds to HasPending and PendingCount
 * on the header's binding context, while the bars bind to IsSelected on the templated parent.
 * Styles and the converter come from LookupResource, which searches this view's element tree and
 * then the application resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RapidServiceRequest.Resx;
using RapidServiceRequest.Views.Controls;
using RapidServiceRequest.ViewModels.WorkRequests;

namespace RapidServiceRequest.Views.WorkRequests
{
    public partial class JobListView : RSRScreenContentView
    {
        private DataTemplate CreatePendingTabHeaderTemplate()
        {
            // The factory runs once per use of the template, so each header gets its own controls.
            return new DataTemplate(() =>
            {
                var headerGrid = new Grid
                {
                    Style = (Style)LookupResource("TabHeaderContainer")
                };

                var titleContainer = new StackLayout();
                Grid.SetRow(titleContainer, 0);
                titleContainer.Style = (Style)LookupResource("TabHeaderTitleContainer");

                var titleLabel = new Label
                {
                    Style = (Style)LookupResource("TabHeaderLabel"),
                    Text = AppResources.RequestsListTabTitles_4
                };
                titleContainer.Children.Add(titleLabel);

                var pendingCounter = new CountLabel();
                // The counter is hidden whenever HasPending is false, whatever PendingCount holds.
                pendingCounter.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasPending"));
                pendingCounter.Style = (Style)LookupResource("TabHeaderCounter");
                pendingCounter.SetBinding(CountLabel.TagTextProperty, new Binding("PendingCount"));
                titleContainer.Children.Add(pendingCounter);

                headerGrid.Children.Add(titleContainer);

                var selectionIndicator = new BoxView();
                Grid.SetRow(selectionIndicator, 1);
                // TemplateBinding resolves against the templated parent, not the binding context.
                selectionIndicator.SetBinding(VisualElement.IsVisibleProperty, new TemplateBinding("IsSelected"));
                selectionIndicator.Style = (Style)LookupResource("TabHeaderSelectionIndicator");
                headerGrid.Children.Add(selectionIndicator);

                var transparentIndicator = new BoxView();
                Grid.SetRow(transparentIndicator, 1);
                // With the inverse converter, exactly one bar shows: the selection bar when
                // IsSelected is true, the transparent bar otherwise.
                transparentIndicator.SetBinding(
                    VisualElement.IsVisibleProperty,
                    new TemplateBinding("IsSelected", converter: (IValueConverter)LookupResource("InverseBoolConverter")));
                transparentIndicator.Style = (Style)LookupResource("TabHeaderSelectionIndicatorTransparent");
                headerGrid.Children.Add(transparentIndicator);

                return headerGrid;
            });
        }

        /// <summary>
        /// Walks up through Parent and returns the first match, so a nearer dictionary overrides an
        /// outer one.
        /// </summary>
        private object LookupResource(string key)
        {
            Element element = this;
            while (element != null)
            {
                if (element is VisualElement visual && visual.Resources != null && visual.Resources.TryGetValue(key, out var value))
                    return value;
                element = element.Parent;
            }

            // The application resources are searched only after the element tree yields no match.
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
                return applicationValue;

            // A missing key gives null, which casts to a null Style or converter without throwing.
            return null;
        }
    }
}
