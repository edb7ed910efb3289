/*
 * Adds two collection helpers: one builds a HashSet from any sequence, and one gets an item by
 * position from a non-generic ICollection.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace RapidServiceRequest.Extensions
{
    public static class EnumerableExtensions
    {
        /// 07/21
        /// Linq App Store Distribution Workaround
        public static HashSet<T> ToHashSet<T>(this IEnumerable<T> en)
        {
            // Duplicates are dropped and order is lost. A null input throws from the HashSet
            // constructor.
            return new HashSet<T>(en);
        }

        /// <summary>
        /// Walks the collection from the start, so each call costs up to index steps. A negative
        /// index, or one at or past the count, returns null.
        /// </summary>
        public static Object ElementAt(this ICollection collection, int index)
        {
            int i = 0;

            foreach (Object obj in collection)
            {
                if (i == index)
                    return obj;
                i = i + 1;
            }
            return null;
        }
    }
}
