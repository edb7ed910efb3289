// Stands in for the Telerik.XamarinForms.DataControls.ListView types that RadListView's users name: the
// item cell, the item style, the selection mode and the event arguments.
using System;
using Xamarin.Forms;

namespace Telerik.XamarinForms.DataControls.ListView
{
    /// <summary>The cell an ItemTemplate returns; its View is the item's content.</summary>
    public class ListViewTemplateCell : ViewCell
    {
    }

    public enum Location
    {
        None,
        Top,
        Bottom,
        Left,
        Right,
        All
    }

    public enum SelectionMode
    {
        None,
        Single,
        Multiple
    }

    /// <summary>The look of an item: its background, and which sides get a border line (drawn by a renderer).</summary>
    public class ListViewItemStyle : BindableObject
    {
        public static readonly BindableProperty BackgroundColorProperty =
            BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(ListViewItemStyle), Color.Default);

        public static readonly BindableProperty BorderLocationProperty =
            BindableProperty.Create(nameof(BorderLocation), typeof(Location), typeof(ListViewItemStyle), Location.None);

        public Color BackgroundColor
        {
            get => (Color)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }

        public Location BorderLocation
        {
            get => (Location)GetValue(BorderLocationProperty);
            set => SetValue(BorderLocationProperty, value);
        }
    }

    public class ItemTapEventArgs : EventArgs
    {
        public ItemTapEventArgs(object item) => Item = item;

        public object Item { get; }
    }

    public class ItemHoldEventArgs : EventArgs
    {
        public ItemHoldEventArgs(object item) => Item = item;

        public object Item { get; }
    }

    public class ItemSwipeStartingEventArgs : EventArgs
    {
        public ItemSwipeStartingEventArgs(object item) => Item = item;

        public object Item { get; }
    }

    public class ItemSwipeCompletedEventArgs : EventArgs
    {
        public ItemSwipeCompletedEventArgs(object item) => Item = item;

        public object Item { get; }
    }

    public class PullToRefreshRequestedEventArgs : EventArgs
    {
    }
}
