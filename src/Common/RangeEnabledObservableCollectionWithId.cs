/*
 * ObservableCollection of ID-carrying items whose Replace reconciles the current items with a new
 * set by ID instead of clearing them, so items present on both sides keep their positions. Changes
 * go straight to the inner Items list, followed by one Reset event; Replace raises it only when
 * something changed. IDs must be unique on each side, since ToDictionary throws ArgumentException
 * on a duplicate key.
 */
namespace RapidServiceRequest.Common {
    using RapidServiceRequest.Data;
    using RapidServiceRequest.Extensions;

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;

    public class RangeEnabledObservableCollectionWithID<T> : ObservableCollection<T> where T : IID, IEquatable<T> {
        public RangeEnabledObservableCollectionWithID() {
        }

        public RangeEnabledObservableCollectionWithID( IEnumerable<T> data ) => this.InsertRange( data );

        public RangeEnabledObservableCollectionWithID( T[] data ) => this.InsertRange( data );

        public void InsertRange( IEnumerable<T> newItems ) {
            this.CheckReentrancy();
            foreach( var newItem in newItems ) {
                this.Items.Add( newItem );
            }

            this.OnCollectionChanged( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
        }

        public void Replace( IEnumerable<T> replacementItems ) {
            this.CheckReentrancy();
            var hasChanges = false;
            var leftDict = this.Items.ToDictionary( p => p.ID, p => p );
            // replacementItems is enumerated here and again for each updated or new ID, so it must
            // yield the same items every time.
            var rightDict = replacementItems.ToDictionary( p => p.ID, p => p );


            // The loops below apply the Delete, Update and New ID sets from Changesets, in that
            // order.
            var ch = Changesets<int>.Get( leftDict.Keys.ToHashSet(), rightDict.Keys.ToHashSet() );

            foreach( var id in ch.Delete ) {
                var item = this.Items.FirstOrDefault( p => p.ID == id );
                this.Items.Remove( item );
                hasChanges = true;
            }

            foreach( var id in ch.Update ) {
                var rightItem = replacementItems.FirstOrDefault( p => p.ID == id );
                var leftItem = this.Items.FirstOrDefault( p => p.ID == id );
                // The item is replaced in place only when Equals reports a difference, so
                // identical items cause no event.
                if( !rightItem.Equals( leftItem ) ) {
                    var idx = this.Items.IndexOf( leftItem );
                    this.Items[ idx ] = rightItem;
                    hasChanges = true;
                }
            }

            foreach( var id in ch.New ) {
                var rightItem = replacementItems.FirstOrDefault( p => p.ID == id );
                // New items go to the end. For example, current [1, 2] and replacement [2, 3] with
                // Delete {1}, Update {2} and New {3} yield [2, 3].
                this.Items.Add( rightItem );
                hasChanges = true;
            }

            if( hasChanges ) {
                this.OnCollectionChanged( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
            }
        }

        /// <summary>
        /// Replaces the first item for which equalityComparator(replacedItem, item) holds. With no
        /// match, nothing changes and no event fires.
        /// </summary>
        public void Replace( T replacedItem, System.Func<T, T, bool> equalityComparator ) {
            this.CheckReentrancy();
            var changed = false;
            for( var i = 0; i < this.Items.Count; i++ ) {
                var item = this.Items[ i ];
                if( equalityComparator.Invoke( replacedItem, item ) ) {
                    this.Items.RemoveAt( i );
                    this.Items.Insert( i, replacedItem );
                    changed = true;

                    break;
                }
            }

            if( changed ) {
                this.OnCollectionChanged( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
            }
        }

        public void RaiseCollectionChanged()
            => this.OnCollectionChanged( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
    }
}
