/*
 * Builds the header template for the active-requests tab. The title label and count badge bind to
 * the view model. Two boxes in row 1 show the selection state of the tab item that hosts the
 * header. Every style comes from this view's Resources by key, so those keys must be present
 * whenever header content is created.
 */
using RapidServiceRequest.Resx;
using RapidServiceRequest.ViewModels;
using RapidServiceRequest.Views.Controls;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.WorkRequests
{
    public partial class JobListView : RSRScreenContentView
    {
		#region small controls/styles for tabs
		private DataTemplate LoadDataTemplate()
		{
            // The factory lambda runs each time the template creates content, so resource lookups
            // happen then, not when LoadDataTemplate is called.
            return new DataTemplate(() =>
            {
                Grid grid = new Grid
                {
                    Style = (Style)this.Resources["TabHeaderContainer"]
                };


                StackLayout stackLayout = new StackLayout
                {
                    Style = (Style)this.Resources["TabHeaderTitleContainer"],
                };
                Grid.SetRow(stackLayout, 0);

                Label label = new Label
                {
                    LineBreakMode = LineBreakMode.NoWrap,
                    Style = (Style)this.Resources["TabHeaderLabel"],
                    Text = AppResources.RequestsListTabTitles_1
                };
                stackLayout.Children.Add(label);

                CountLabel countLabel = new CountLabel
                {
                    Style = (Style)this.Resources["TabHeaderCounter"],
                };
                // Plain Bindings resolve against the inherited BindingContext, which must expose
                // ActiveCount and HasActive; the badge is hidden whenever HasActive is false.
                countLabel.SetBinding(CountLabel.TagTextProperty, new Binding("ActiveCount"));
                countLabel.SetBinding(IsVisibleProperty, new Binding("HasActive"));
                stackLayout.Children.Add(countLabel);

                grid.Children.Add(stackLayout);

                BoxView topSelectionBox = new BoxView
                {
                    Style = (Style)this.Resources["TabHeaderSelectionIndicator"]
                };
                Grid.SetRow(topSelectionBox, 1);
                // TemplateBinding reads IsSelected from the templated parent, not from the view
                // model.
                topSelectionBox.SetBinding(IsVisibleProperty, new TemplateBinding("IsSelected"));
                grid.Children.Add(topSelectionBox);

                BoxView topTransparentBox = new BoxView
                {
                    Style = (Style)this.Resources["TabHeaderSelectionIndicatorTransparent"]
                };
                Grid.SetRow(topTransparentBox, 1);
                // Shares row 1 with the selection box and binds the same IsSelected through the
                // InverseBoolConverter resource, so one flag drives both boxes.
                topTransparentBox.SetBinding(IsVisibleProperty, new TemplateBinding("IsSelected", converter: (IValueConverter)this.Resources["InverseBoolConverter"]));
                grid.Children.Add(topTransparentBox);

                return grid;
            });
		}
		#endregion 

    }
}
