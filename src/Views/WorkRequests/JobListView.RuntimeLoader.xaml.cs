/*
 * Loads this job list view's XAML at runtime and stores its named grid, tab view, the four tabs
 * (active, upcoming, completed, pending) and their list views in fields. It also supplies a data
 * template that builds a white "more" label, styled from an "IconLabel" resource.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RapidServiceRequest.Views.Controls;
using Xamarin.Forms.Xaml.Internals;

namespace RapidServiceRequest.Views.WorkRequests
{
    public partial class JobListView : RSRScreenContentView
    {
        /// <summary>
        /// The XAML must be loaded first, because each FindByName lookup below searches the name
        /// scope that loading creates.
        /// </summary>
        private void __InitComponentRuntime() {
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(JobListView));
            this.MainContainer = global::Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Grid>(this, "MainContainer");
            this.TabView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Primitives.RadTabView>(this, "TabView");
            this.ActiveTab = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Primitives.TabViewItem>(this, "ActiveTab");
            this.ActiveListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::RapidServiceRequest.Views.Controls.RSRListView>(this, "ActiveListView");
            this.UpcomingTab = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Primitives.TabViewItem>(this, "UpcomingTab");
            this.UpcomingListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::RapidServiceRequest.Views.Controls.RSRListView>(this, "UpcomingListView");
            this.CompletedTab = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Primitives.TabViewItem>(this, "CompletedTab");
            this.CompletedListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::RapidServiceRequest.Views.Controls.RSRListView>(this, "CompletedListView");
            this.PendingTab = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Primitives.TabViewItem>(this, "PendingTab");
            this.PendingListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::RapidServiceRequest.Views.Controls.RSRListView>(this, "PendingListView");
        }

        /// <summary>
        /// Each read creates a new template, and the template calls CreateMoreIconLabel to build a
        /// fresh label every time it is applied.
        /// </summary>
        private DataTemplate MoreIconTemplate
        {
            get { return new DataTemplate(CreateMoreIconLabel); }
        }

        private object CreateMoreIconLabel()
        {
            object style;
            // The view's own resources are checked first, then the application's. If neither has
            // "IconLabel", or Application.Current is null, style stays null.
            if (!Resources.TryGetValue("IconLabel", out style))
                Application.Current?.Resources.TryGetValue("IconLabel", out style);

            return new Label
            {
                Margin = new Thickness(4),
                Style = style as Style,
                Text = "more_horiz",
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };
        }
    }
}
