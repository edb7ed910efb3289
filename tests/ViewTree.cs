using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace RapidServiceRequest.Tests
{
    /// <summary>Finds the real view objects of a screen and touches them as a person would.</summary>
    public static class ViewTree
    {
        public static IEnumerable<Element> All(Element root)
        {
            yield return root;
            foreach (var child in ((IElementController)root).LogicalChildren.ToList())
            {
                foreach (var element in All(child))
                {
                    yield return element;
                }
            }
        }

        public static T Find<T>(Element root, Func<T, bool> match = null) where T : Element =>
            All(root).OfType<T>().First(e => match == null || match(e));

        /// <summary>A tap on the view: its tap gestures, as the renderer sends them.</summary>
        public static void Tap(View view)
        {
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
            {
                tap.SendTapped(view);
            }
        }
    }
}
