/*
 * ObservableCollection whose bulk operations edit the inner Items list, which skips per-item
 * notifications, and then raise one Reset CollectionChanged event. No PropertyChanged for Count is
 * sent. Each mutator first calls CheckReentrancy, which throws when the collection is changed from
 * a CollectionChanged handler while several handlers are attached.
 */
namespace RapidServiceRequest.Common {
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;

    public class RangeEnabledObservableCollection<T> : ObservableCollection<T> {
        public RangeEnabledObservableCollection() {
        }

        public RangeEnabledObservableCollection( IEnumerable<T> data ) => this.InsertRange( data );

        public RangeEnabledObservableCollection( T[] data ) => this.InsertRange( data );

        /// <summary>
        /// Appends in order; an empty sequence still raises Reset.
        /// </summary>
        public void InsertRange( IEnumerable<T> newItems ) {
            this.CheckReentrancy();
            foreach( var newItem in newItems ) {
                this.Items.Add( newItem );
            }

            this.OnCollectionChanged( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
        }

        public void Replace( IEnumerable<T> replacementItems ) {
            this.CheckReentrancy();
            this.Items.Clear();
            foreach( var newItem in replacementItems ) {
                this.Items.Add( newItem );
            }

            this.OnCollectionChanged( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
        }

        /// <summary>
        /// Puts replacedItem at the first index where equalityComparator(replacedItem, existing) is
        /// true. With no match, nothing is added and no event is raised.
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

        /// <summary>
        /// Forces a Reset after changes the collection cannot see, such as edits made inside its
        /// items.
        /// </summary>
        public void RaiseCollectionChanged()
            => this.OnCollectionChanged( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
    }
}
