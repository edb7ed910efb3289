/*
 * Builds a ListView with element recycling that pushes an is-at-top flag to its binding source and
 * allows pull-to-refresh only while at the top. After an item is tapped, the next scroll event
 * schedules a one-shot timer that scrolls the tapped item to the top. Saving and restoring the
 * scroll position depends on three delegates that must be assigned from outside. PreserveScroll
 * should run before RestoreScroll.
 */
using System;
using Xamarin.Forms;

namespace RapidServiceRequest.Views.Controls
{
    public class RSRListView : ListView
    {
        public static readonly BindableProperty IsScrolledToTopProperty = BindableProperty.Create(nameof(IsScrolledToTop), typeof(bool), typeof(RSRRadioButton), true, BindingMode.OneWayToSource);
        public bool IsScrolledToTop
        {
            get => (bool)GetValue(IsScrolledToTopProperty);
            set => SetValue(IsScrolledToTopProperty, value);
        }

        int? lastFirstVisibleItemIndex;
        double? lastScrollY;
        public Func<int> GetFirstVisibleItemIndex { get; set; }
        public Func<double> GetTopOffset { get; set; }
        public Action<int, double> ScrollToItem { get; set; }

        bool isScrollToPreviouslyVisiblePosition;

        public RSRListView() : base(ListViewCachingStrategy.RecycleElement)
        {
            // Starts as true so the bound source sees a fresh list as being at the top before any
            // scroll event arrives.
            IsScrolledToTop = true;
            Scrolled += RSRListView_Scrolled;
            ItemTapped += ListView_ItemTapped;
        }

        void RSRListView_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Using <= rather than == treats negative overscroll offsets as being at the top.
            IsScrolledToTop = e.ScrollY <= 0;
            RefreshAllowed = IsScrolledToTop && IsPullToRefreshEnabled;

            if (isScrollToPreviouslyVisiblePosition)
            {
                // The flag is cleared before the timer is scheduled, so later scroll events do not
                // schedule the re-anchoring again.
                isScrollToPreviouslyVisiblePosition = false;

                Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
                {
                    if (tappedItem != null)
                    {
                        ScrollTo(tappedItem, ScrollToPosition.Start, false);
                        tappedItem = null;
                    }

                    // Returning false stops the timer after one run, 200 ms after the scroll
                    // event.
                    return false;
                });
            }
        }

        public void PreserveScroll()
        {
            // If a delegate is unassigned, the stored value stays null, and RestoreScroll then
            // treats it as 0.
            lastFirstVisibleItemIndex = GetFirstVisibleItemIndex?.Invoke();
            lastScrollY = GetTopOffset?.Invoke();
        }

        public void RestoreScroll()
        {
            // With nothing preserved, for example, this calls ScrollToItem(0, 0), which targets
            // the first item at offset zero.
            ScrollToItem?.Invoke(lastFirstVisibleItemIndex ?? 0, lastScrollY ?? 0);
        }

        object tappedItem;
        void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The item is only remembered here; the scroll itself waits for the next Scrolled
            // event.
            tappedItem = e.Item;
            isScrollToPreviouslyVisiblePosition = true;
        }
    }
}
