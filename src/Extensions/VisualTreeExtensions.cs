/*
 * Navigates the Xamarin.Forms element tree in both directions. Upward, it follows Parent links.
 * Downward, it uses reflection to read any property named Content or Children, so it works for
 * layouts and content views without knowing their types. Searches are depth-first, and each
 * element is visited before its descendants.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace RapidServiceRequest.Extensions
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// Recursively checks each ancestor and returns the nearest one of type T, never the
        /// element itself. It returns null at the root.
        /// </summary>
        public static T GetParent<T>(this Element element) where T : class
        {
            if (element.Parent is T)
                return element.Parent as T;
            else if (element.Parent != null)
                return element.Parent.GetParent<T>();

            return null;
        }

        /// <summary>
        /// Lazily yields every descendant of type T in pre-order, without the element itself. For
        /// example, a ContentPage holding a StackLayout with a Label and an Entry yields
        /// StackLayout, Label, Entry for View. Each nesting level adds another nested iterator.
        /// </summary>
        public static IEnumerable<T> GetChildren<T>(this Element element) where T : class
        {
            var elProps = element.GetType().GetRuntimeProperties();
            var contentProp = elProps.FirstOrDefault(w => w.Name == "Content");

            // When a Content property exists, Children is not checked, even if Content holds null.
            if (contentProp != null)
            {
                var content = contentProp.GetValue(element) as Element;

                if (content != null)
                {
                    if (content is T)
                        yield return content as T;

                    // The search goes past matches, so a matching element's own matching
                    // descendants are yielded too.
                    foreach (var result in GetChildren<T>(content))
                        yield return result;
                }
            }
            else if (elProps.FirstOrDefault(w => w.Name == "Children") is PropertyInfo prop)
            {
                var children = prop.GetValue(element) as IEnumerable;

                foreach (var child in children)
                {
                    // Items that are not Elements are skipped, together with anything under them.
                    var content = child as Element;

                    if (content != null)
                    {
                        if (content is T)
                            yield return content as T;

                        foreach (var result in GetChildren<T>(content))
                            yield return result;
                    }
                }
            }
        }

        // adapted from here: https://stackoverflow.com/questions/34431861/how-to-get-children-from-element-in-xamarin-forms/34462508#34462508
        public static T GetFirstChild<T>(this Element element) where T : class
        {
            // Finds the first descendant of type T in the same pre-order as GetChildren, without
            // the element itself, and stops at the first hit.
            var properties = element.GetType().GetRuntimeProperties();
            var contentProperty = properties.FirstOrDefault(w => w.Name == "Content");

            if (contentProperty != null)
            {
                var content = contentProperty.GetValue(element) as Element;

                if (content != null)
                {
                    // A matching element is returned before its own descendants are searched.
                    if (content is T)
                        return content as T;

                    var theChild = content.GetFirstChild<T>();
                    if (theChild != null)
                        return theChild;
                }
            }

            // Unlike GetChildren, Children is still searched when a Content property exists but
            // nothing under it matched.
            var childProperty = properties.FirstOrDefault(w => w.Name == "Children");
            if (childProperty != null)
            {
                var children = childProperty.GetValue(element) as IEnumerable;

                foreach (var child in children)
                {
                    var content = child as Element;

                    if (content != null)
                    {
                        if (content is T)
                            return content as T;

                        var theChild = content.GetFirstChild<T>();
                        if (theChild != null)
                            return theChild;
                    }
                }
            }

            // Null means neither Content nor Children led to an element of type T.
            return null;
        }
    }



}
