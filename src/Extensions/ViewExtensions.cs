/*
 * Gives views a dimmed enabled look and sets up tap handling, so an element has only one tap
 * recognizer at a time.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RapidServiceRequest.Extensions
{
    public static class ViewExtensions
    {
        public static void UpdateEnabledState(this VisualElement[] elements, bool enable)
        {
            foreach(var element in elements)
            {
                element.UpdateEnabledState(enable);
            }
        }
        /// <summary>
        /// Changes only Opacity, to 1 or 0.6. IsEnabled is left alone, so a dimmed element still
        /// takes input.
        /// </summary>
        public static void UpdateEnabledState(this VisualElement element, bool enable)
        {
            element.Opacity = enable ? 1 : 0.6;
        }



        /// <summary>
        /// Unsubscribes the handler from every tap recognizer, then clears all gesture recognizers,
        /// including ones that do not handle taps.
        /// </summary>
        public static void RemoveTappedEventHandler(this View element, EventHandler tappedEventHandler)
        {
            element.GestureRecognizers.ForEach(p =>
            {
                if (p is TapGestureRecognizer tap)
                    tap.Tapped -= tappedEventHandler;
            });

            element.GestureRecognizers.Clear();
        }

        public static void AddTappedEventHandler(this View element, EventHandler tappedEventHandler)
        {
            // Clearing first leaves exactly one recognizer after the add, so calling this
            // repeatedly never attaches the handler twice.
            element.RemoveTappedEventHandler(tappedEventHandler);

            var tap = new TapGestureRecognizer();
            tap.Tapped += tappedEventHandler;
            element.GestureRecognizers.Add(tap);
        }
    }
}
