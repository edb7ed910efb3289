/*
 * Wraps a Telerik RadListView so that a tap or hold made while a swipe is open, or within 500 ms
 * after SwipeDelayLastAt, closes the swipe and is dropped. Otherwise it goes to the base list.
 * Holds that get through also run the bindable LongPressCommand with the held item. Nothing in
 * this class writes SwipeDelayLastAt or IsSwipeOpen, so whatever tracks swipes must keep both
 * current.
 */
using System;
using System.Windows.Input;
using Telerik.XamarinForms.DataControls;
using Xamarin.Forms;

namespace RapidServiceRequest.Views.Controls
{
    public class RSRRadListView : RadListView
    {
        /// <summary>
        /// Null means no swipe time is known, so only IsSwipeOpen can block input.
        /// </summary>
        public DateTime? SwipeDelayLastAt { get; set; }
        public bool IsSwipeOpen { get; set; }

        public static readonly BindableProperty LongPressCommandProperty = BindableProperty.Create(
            "LongPressCommand",
            typeof(ICommand),
            typeof(LongPressEnabledFrame),
            default(ICommand),
            BindingMode.OneWay
        );

        // Time in milliseconds after a swipe during which taps and holds are ignored
        private const int delayMillisecondsOnTap = 500;

        public ICommand LongPressCommand
        {
            get { return (ICommand)GetValue(LongPressCommandProperty); }
            set { SetValue(LongPressCommandProperty, value); }
        }

        #region Constructor

        public RSRRadListView()
        { }

        #endregion Constructor

        protected override void OnItemHold(object item)
        {
            var now = DateTime.Now;
            // Example: a swipe recorded at 0 ms and a hold at 400 ms gives 400 ≤ 500, so it is
            // skipped. A hold at 600 ms gets through.
            if ((SwipeDelayLastAt.HasValue && (now - SwipeDelayLastAt.Value).TotalMilliseconds <= delayMillisecondsOnTap) || IsSwipeOpen)
            {
                EndItemSwipe(false);
                Console.WriteLine("OnItemHold SKIP");
                return;
            }
            // Base handling runs first, then the command gets the same item; a null command adds
            // nothing.
            base.OnItemHold(item);
            LongPressCommand?.Execute(item);
        }

        protected override void OnItemTap(object item)
        {
            var now = DateTime.Now;
            // Same gate as OnItemHold, so a tap right after a swipe ends the swipe instead of
            // selecting the item.
            if ((SwipeDelayLastAt.HasValue && (now - SwipeDelayLastAt.Value).TotalMilliseconds <= delayMillisecondsOnTap) || IsSwipeOpen)
            {
                EndItemSwipe(false);
                Console.WriteLine("OnItemTap SKIP");
                return;
            }
            Console.WriteLine($"Tapped {DateTime.Now.Ticks}");
            base.OnItemTap(item);
        }
    }
}
