/*
 * Keeps a bindable list of items identified by long IDs. On Replace it merges a new snapshot into
 * the list by ID, so surviving items stay where they are and only removed, changed or added items
 * are touched. Edits are made on the inner Items list and followed by a single Reset, which
 * Replace skips when nothing differed. Neither the current contents nor the snapshot may repeat an
 * ID, because building either dictionary would throw ArgumentException.
 */
namespace RapidServiceRequest.Common {
    using RapidServiceRequest.Data;
    using RapidServiceRequest.Extensions;

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;

    public class RangeEnabledObservableCollectionWithLongID<T> : ObservableCollection<T> where T : ILongID, IEquatable<T> {
        public RangeEnabledObservableCollectionWithLongID() {
        }

        public RangeEnabledObservableCollectionWithLongID( IEnumerable<T> data ) => this.InsertRange( data );

        public RangeEnabledObservableCollectionWithLongID( T[] data ) => this.InsertRange( data );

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
            // The snapshot is read here and then searched again for every updated or added ID, so
            // it should be a stable collection rather than a one-shot query.
            var rightDict = replacementItems.ToDictionary( p => p.ID, p => p );


            var ch = Changesets<long>.Get( leftDict.Keys.ToHashSet(), rightDict.Keys.ToHashSet() );

            // Removal happens first, so the positions found by IndexOf in the update loop refer to
            // the shortened list.
            foreach( var id in ch.Delete ) {
                var item = this.Items.FirstOrDefault( p => p.ID == id );
                this.Items.Remove( item );
                hasChanges = true;
            }

            foreach( var id in ch.Update ) {
                var rightItem = replacementItems.FirstOrDefault( p => p.ID == id );
                var leftItem = this.Items.FirstOrDefault( p => p.ID == id );
                // Equality comes from IEquatable<T>; an unchanged item keeps its object and does
                // not set hasChanges.
                if( !rightItem.Equals( leftItem ) ) {
                    var idx = this.Items.IndexOf( leftItem );
                    this.Items[ idx ] = rightItem;
                    hasChanges = true;
                }
            }

            foreach( var id in ch.New ) {
                var rightItem = replacementItems.FirstOrDefault( p => p.ID == id );
                // Added items are appended after all existing ones, in the order Changesets lists
                // them in New.
                this.Items.Add( rightItem );
                hasChanges = true;
            }

            if( hasChanges ) {
                this.OnCollectionChanged( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
            }
        }


        /// <summary>
        /// Only the first match is swapped; the comparator receives the incoming item first and the
        /// existing one second.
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
