/*
 * Appends a sequence to an ObservableCollection one item at a time, so each item raises its own
 * change notification.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace RapidServiceRequest.Extensions
{
    public static class ObservableCollectionExtensions
    {
        public static void AddRange<T>(
            this ObservableCollection<T> destination,
            IEnumerable<T> source)
        {
            // ToList takes a snapshot first, so the source is fully enumerated before any item is
            // added.
            source.ToList().ForEach(destination.Add);
        }
    }
}
