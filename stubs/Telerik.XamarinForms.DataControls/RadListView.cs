// Stands in for Telerik's RadListView: a Xamarin.Forms ListView (its Content) showing ItemsSource through
// ItemTemplate (a ViewCell such as ListViewTemplateCell). With IsItemSwipeEnabled each item sits in a
// SwipeView whose left (or right) side shows ItemSwipeContentTemplate, SwipeOffset wide.
// What a person or a test does, the way a renderer delivers it:
//   tap:   the inner ListView's ItemTapped (ListView.NotifyRowTapped)  -> OnItemTap -> ItemTapped
//   hold:  SendItemHold(item)                                           -> OnItemHold -> ItemHold
//   swipe: the item's SwipeView SwipeStarted / SwipeEnded               -> ItemSwipeStarting / ItemSwipeCompleted
//   pull:  the inner ListView's Refreshing (ListView.BeginRefresh)      -> RefreshRequested; EndRefresh ends it
using System;
using System.Collections;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using TelerikSelectionMode = Telerik.XamarinForms.DataControls.ListView.SelectionMode;

namespace Telerik.XamarinForms.DataControls
{
    public class RadListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RadListView),
                propertyChanged: (b, o, n) => ((RadListView)b).list.ItemsSource = (IEnumerable)n);

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(RadListView), propertyChanged: OnCellPartChanged);

        public static readonly BindableProperty ItemSwipeContentTemplateProperty =
            BindableProperty.Create(nameof(ItemSwipeContentTemplate), typeof(DataTemplate), typeof(RadListView), propertyChanged: OnCellPartChanged);

        public static readonly BindableProperty IsItemSwipeEnabledProperty =
            BindableProperty.Create(nameof(IsItemSwipeEnabled), typeof(bool), typeof(RadListView), false, propertyChanged: OnCellPartChanged);

        public static readonly BindableProperty SwipeOffsetProperty =
            BindableProperty.Create(nameof(SwipeOffset), typeof(Thickness), typeof(RadListView), default(Thickness), propertyChanged: OnCellPartChanged);

        public static readonly BindableProperty ItemStyleProperty =
            BindableProperty.Create(nameof(ItemStyle), typeof(ListViewItemStyle), typeof(RadListView), propertyChanged: OnCellPartChanged);

        public static readonly BindableProperty SelectedItemStyleProperty =
            BindableProperty.Create(nameof(SelectedItemStyle), typeof(ListViewItemStyle), typeof(RadListView));

        public static readonly BindableProperty PressedItemStyleProperty =
            BindableProperty.Create(nameof(PressedItemStyle), typeof(ListViewItemStyle), typeof(RadListView));

        public static readonly BindableProperty IsPullToRefreshEnabledProperty =
            BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(RadListView), false,
                propertyChanged: (b, o, n) => ((RadListView)b).list.IsPullToRefreshEnabled = (bool)n);

        /// <summary>
        /// Multiple maps to single selection here, so only one item can stay selected at a time,
        /// whereas Telerik's RadListView keeps several items selected in Multiple mode.
        /// </summary>
        public static readonly BindableProperty SelectionModeProperty =
            BindableProperty.Create(nameof(SelectionMode), typeof(TelerikSelectionMode), typeof(RadListView), TelerikSelectionMode.Single,
                propertyChanged: (b, o, n) => ((RadListView)b).list.SelectionMode =
                    (TelerikSelectionMode)n == TelerikSelectionMode.None ? ListViewSelectionMode.None : ListViewSelectionMode.Single);

        readonly Xamarin.Forms.ListView list;
        SwipeView openSwipeView;

        public RadListView()
        {
            // Rows take their content's height; the item templates draw their own separator lines.
            list = new Xamarin.Forms.ListView(ListViewCachingStrategy.RetainElement)
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new DataTemplate(CreateCell)
            };
            list.ItemTapped += (s, e) => OnItemTap(e.Item);
            list.Refreshing += (s, e) => RefreshRequested?.Invoke(this, new PullToRefreshRequestedEventArgs());
            Content = list;
        }

        public event EventHandler<ItemTapEventArgs> ItemTapped;
        public event EventHandler<ItemHoldEventArgs> ItemHold;
        public event EventHandler<ItemSwipeStartingEventArgs> ItemSwipeStarting;
        public event EventHandler<ItemSwipeCompletedEventArgs> ItemSwipeCompleted;
        public event EventHandler<PullToRefreshRequestedEventArgs> RefreshRequested;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public DataTemplate ItemSwipeContentTemplate
        {
            get => (DataTemplate)GetValue(ItemSwipeContentTemplateProperty);
            set => SetValue(ItemSwipeContentTemplateProperty, value);
        }

        public bool IsItemSwipeEnabled
        {
            get => (bool)GetValue(IsItemSwipeEnabledProperty);
            set => SetValue(IsItemSwipeEnabledProperty, value);
        }

        /// <summary>How far an item moves to reveal the swipe content: Left when swiped right, Right when swiped left.</summary>
        public Thickness SwipeOffset
        {
            get => (Thickness)GetValue(SwipeOffsetProperty);
            set => SetValue(SwipeOffsetProperty, value);
        }

        public ListViewItemStyle ItemStyle
        {
            get => (ListViewItemStyle)GetValue(ItemStyleProperty);
            set => SetValue(ItemStyleProperty, value);
        }

        /// <summary>Selected and pressed looks are drawn by a renderer.</summary>
        public ListViewItemStyle SelectedItemStyle
        {
            get => (ListViewItemStyle)GetValue(SelectedItemStyleProperty);
            set => SetValue(SelectedItemStyleProperty, value);
        }

        public ListViewItemStyle PressedItemStyle
        {
            get => (ListViewItemStyle)GetValue(PressedItemStyleProperty);
            set => SetValue(PressedItemStyleProperty, value);
        }

        public bool IsPullToRefreshEnabled
        {
            get => (bool)GetValue(IsPullToRefreshEnabledProperty);
            set => SetValue(IsPullToRefreshEnabledProperty, value);
        }

        public TelerikSelectionMode SelectionMode
        {
            get => (TelerikSelectionMode)GetValue(SelectionModeProperty);
            set => SetValue(SelectionModeProperty, value);
        }

        /// <summary>Ends a pull-to-refresh; the indicator stops either way.</summary>
        public void EndRefresh(bool success) => list.EndRefresh();

        /// <summary>Closes the item whose swipe content is shown.</summary>
        public void EndItemSwipe(bool isAnimated)
        {
            openSwipeView?.Close(isAnimated);
            openSwipeView = null;
        }

        /// <summary>A long press on the item, as a renderer reports it.</summary>
        public void SendItemHold(object item) => OnItemHold(item);

        protected virtual void OnItemTap(object item) => ItemTapped?.Invoke(this, new ItemTapEventArgs(item));

        protected virtual void OnItemHold(object item) => ItemHold?.Invoke(this, new ItemHoldEventArgs(item));

        static void OnCellPartChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A new template makes the inner list build its cells again.
            var listView = (RadListView)bindable;
            listView.list.ItemTemplate = new DataTemplate(listView.CreateCell);
        }

        object CreateCell()
        {
            var cell = (ViewCell)ItemTemplate?.CreateContent() ?? new ListViewTemplateCell { View = new Label() };
            var view = cell.View;
            if (view == null)
                return cell;
            // Of ItemStyle only the background is used, and it is set on the item's own view when
            // the cell is built; the border lines that Telerik's RadListView draws from
            // BorderLocation are not drawn here.
            if (ItemStyle != null && ItemStyle.BackgroundColor != Color.Default)
                view.BackgroundColor = ItemStyle.BackgroundColor;
            if (!IsItemSwipeEnabled || ItemSwipeContentTemplate == null)
                return cell;

            cell.View = null;
            var swipeView = new SwipeView { Content = view };
            if (SwipeOffset.Left > 0)
                swipeView.LeftItems = SwipeItemsFor(SwipeOffset.Left);
            if (SwipeOffset.Right > 0)
                swipeView.RightItems = SwipeItemsFor(SwipeOffset.Right);
            swipeView.SwipeStarted += (s, e) => ItemSwipeStarting?.Invoke(this, new ItemSwipeStartingEventArgs(swipeView.BindingContext));
            swipeView.SwipeEnded += (s, e) =>
            {
                openSwipeView = e.IsOpen ? swipeView : null;
                ItemSwipeCompleted?.Invoke(this, new ItemSwipeCompletedEventArgs(swipeView.BindingContext));
            };
            cell.View = swipeView;
            return cell;
        }

        SwipeItems SwipeItemsFor(double width)
        {
            var items = new SwipeItems { new SwipeItemView { WidthRequest = width, Content = (View)ItemSwipeContentTemplate.CreateContent() } };
            items.Mode = SwipeMode.Reveal;
            return items;
        }
    }
}
