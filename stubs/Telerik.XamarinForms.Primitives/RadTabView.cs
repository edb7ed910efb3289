// Stands in for Telerik's RadTabView, TabViewHeader, TabViewItem and TabViewHeaderItem: a header strip of
// the items' header views above a host showing the selected item's content. Selecting one item (its
// IsSelected, or a tap on its header through the header's TapGestureRecognizer) deselects the others;
// with none selected, the first item is selected.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Primitives
{
    [ContentProperty(nameof(Items))]
    public class RadTabView : ContentView
    {
        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(TabViewHeader), typeof(RadTabView), propertyChanged: OnHeaderChanged);

        public static readonly BindableProperty IsContentSwipingEnabledProperty =
            BindableProperty.Create(nameof(IsContentSwipingEnabled), typeof(bool), typeof(RadTabView), true);

        readonly Grid layout = new Grid { RowSpacing = 0, RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Star } } };
        readonly Grid contentHost = new Grid();

        public RadTabView()
        {
            var items = new ObservableCollection<TabViewItem>();
            items.CollectionChanged += (s, e) => Refresh();
            Items = items;
            Grid.SetRow(contentHost, 1);
            layout.Children.Add(contentHost);
            Content = layout;
            Header = new TabViewHeader();
        }

        public TabViewHeader Header
        {
            get => (TabViewHeader)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        /// <summary>Swiping between tabs is a renderer gesture; kept for the renderer.</summary>
        public bool IsContentSwipingEnabled
        {
            get => (bool)GetValue(IsContentSwipingEnabledProperty);
            set => SetValue(IsContentSwipingEnabledProperty, value);
        }

        public IList<TabViewItem> Items { get; }

        static void OnHeaderChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var tabView = (RadTabView)bindable;
            if (oldValue is TabViewHeader oldHeader)
            {
                oldHeader.SetItems(Enumerable.Empty<TabViewHeaderItem>());
                tabView.layout.Children.Remove(oldHeader);
            }
            if (newValue is TabViewHeader newHeader)
                tabView.layout.Children.Add(newHeader);
            tabView.Refresh();
        }

        internal void Refresh()
        {
            foreach (var item in Items)
                item.Owner = this;
            Header?.SetItems(Items.Select(i => i.Header));
            contentHost.Children.Clear();
            foreach (var item in Items.Where(i => i.Content != null))
                contentHost.Children.Add(item.Content);
            if (Items.Count > 0 && !Items.Any(i => i.IsSelected))
                Items[0].IsSelected = true;
        }

        internal void OnItemSelected(TabViewItem selected)
        {
            foreach (var item in Items)
                if (item != selected && item.IsSelected)
                    item.IsSelected = false;
        }
    }

    /// <summary>The strip holding the items' header views, in equal columns.</summary>
    public class TabViewHeader : ContentView
    {
        public static readonly BindableProperty OverflowButtonTemplateProperty =
            BindableProperty.Create(nameof(OverflowButtonTemplate), typeof(DataTemplate), typeof(TabViewHeader));

        public static readonly BindableProperty OverflowPopupBackgroundColorProperty =
            BindableProperty.Create(nameof(OverflowPopupBackgroundColor), typeof(Color), typeof(TabViewHeader), Color.Default);

        readonly Grid strip = new Grid { ColumnSpacing = 0 };

        public TabViewHeader()
        {
            Content = strip;
        }

        /// <summary>The strip never overflows (equal columns), so the overflow button and popup are not built.</summary>
        public DataTemplate OverflowButtonTemplate
        {
            get => (DataTemplate)GetValue(OverflowButtonTemplateProperty);
            set => SetValue(OverflowButtonTemplateProperty, value);
        }

        public Color OverflowPopupBackgroundColor
        {
            get => (Color)GetValue(OverflowPopupBackgroundColorProperty);
            set => SetValue(OverflowPopupBackgroundColorProperty, value);
        }

        internal void SetItems(IEnumerable<TabViewHeaderItem> headers)
        {
            strip.Children.Clear();
            strip.ColumnDefinitions.Clear();
            foreach (var header in headers.Where(h => h != null))
            {
                Grid.SetColumn(header, strip.ColumnDefinitions.Count);
                strip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                strip.Children.Add(header);
            }
        }
    }

    public class TabViewItem : Element
    {
        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(TabViewHeaderItem), typeof(TabViewItem), propertyChanged: OnPartChanged);

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(TabViewItem), propertyChanged: OnPartChanged);

        public static readonly BindableProperty IsSelectedProperty =
            BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(TabViewItem), false, propertyChanged: OnIsSelectedChanged);

        internal RadTabView Owner;

        public TabViewHeaderItem Header
        {
            get => (TabViewHeaderItem)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        static void OnPartChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var item = (TabViewItem)bindable;
            item.ShowSelection();
            item.Owner?.Refresh();
        }

        static void OnIsSelectedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var item = (TabViewItem)bindable;
            item.ShowSelection();
            if ((bool)newValue)
                item.Owner?.OnItemSelected(item);
        }

        void ShowSelection()
        {
            if (Header != null)
            {
                Header.Item = this;
                Header.IsSelected = IsSelected;
            }
            if (Content != null)
                Content.IsVisible = IsSelected;
        }
    }

    /// <summary>
    /// A tab's header view, drawn by its ControlTemplate, which binds IsSelected and Text through its
    /// templated parent and other values through the header's BindingContext.
    /// </summary>
    public class TabViewHeaderItem : TemplatedView
    {
        public static readonly BindableProperty IsSelectedProperty =
            BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(TabViewHeaderItem), false);

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(TabViewHeaderItem));

        internal TabViewItem Item;

        public TabViewHeaderItem()
        {
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (Item != null)
                        Item.IsSelected = true;
                })
            });
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        protected override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ShareBindingContext();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ShareBindingContext();
        }

        // A template's views do not take the control's BindingContext by themselves.
        void ShareBindingContext()
        {
            if (LogicalChildren.Count > 0)
                SetInheritedBindingContext(LogicalChildren[0], BindingContext);
        }
    }
}
