using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Beam.Common.Core.Helpers
{
    /// <summary>
    /// An observable collection wrapper with methods that change their state
    /// via the registered dispatcher.
    /// E.g. it makes sure that the methods are called on the UI thread.
    /// </summary>
    public class UiObservableCollection<T> : ObservableCollection<T>
    {
        private readonly IMainThreadDispatcher _dispatcher;

        // flag to optimize Sort method in case no reordering is required.
        private bool _doNotNotifyCollection;

        /// <summary>
        /// All mutations are routed through this dispatcher, including those made by the base-class
        /// methods.
        /// </summary>
        public UiObservableCollection(IMainThreadDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public void AddSorted(T item, IComparer<T> comparer = null)
        {
            if (comparer == null)
                comparer = Comparer<T>.Default;

            _dispatcher.RequestMainThreadAction(() =>
            {
                int insertionPoint;
                // A linear scan that inserts after elements that compare less, placing the item
                // before any equal elements.
                for (insertionPoint = 0; insertionPoint < Count && comparer.Compare(this[insertionPoint], item) < 0; insertionPoint++)
                {
                }

                Insert(insertionPoint, item);
            });
        }

        /// <summary>
        /// Re-builds the sorting.
        /// This operation might be expensive if there is a lot of entries.
        /// </summary>
        public void UpdateSorted(T item, IComparer<T> comparer = null)
        {
            if (comparer == null)
                comparer = Comparer<T>.Default;

            _dispatcher.RequestMainThreadAction(() =>
            {
                var existingIndex = IndexOf(item);
                if (existingIndex < 0)
                {
                    // Item wasn't added to the collection, so there is nothing to update.
                    return;
                }

                int insertionPoint;
                // Using <= means the scan passes the item itself and its equals, so a correctly
                // placed item yields insertionPoint - 1 == existingIndex.
                for (insertionPoint = 0; insertionPoint < Count && comparer.Compare(this[insertionPoint], item) <= 0; insertionPoint++)
                {
                }

                if (insertionPoint - 1 == existingIndex)
                {
                    // Element is already positioned at the expected place.
                    return;
                }

                // the position where element should be inserted depends on the fact if the element that
                // replaces it is before original position or after it
                // by removing the element before insertion we are changing this point in case InsertionPoint > ExistingIndex
                // this is the reason for this special case

                RemoveAt(existingIndex);

                // Example: for [a,X,b,c] with X now belonging after c, the scan gives 4. After
                // removing index 1 the target becomes 3.
                if (insertionPoint > existingIndex)
                    insertionPoint--;

                Insert(insertionPoint, item);
            });
        }

        /// <summary>
        /// A null comparer makes OrderBy use the default comparer. Items must be unique and
        /// non-null, because Equals and IndexOf are used.
        /// </summary>
        public void Sort(IComparer<T> comparer = null)
        {
            _dispatcher.RequestMainThreadAction(() =>
            {
                //Note: this implementation actually does a LOT of moves that may not be required.
                // fi: lets say we have collection containing numbers [0,1,2,3,4]
                // we need to move item 4 to position 0.
                // collection goes: [4,0,1,2,3]
                // then ObservableCollection{T}.Move moves index 4 to index 0
                // to achieve this ObservableCollection first removes element from source index
                // and then inserts item into target position. These two operations require all other items to be reordered which result in
                // additional notification bees sent to observers
                // without perf measurement it is hard to tell if there is a real performance hit when using simple Sort()
                // instead of UiObservableCollection.Sort(). UI might get a little jerky when assigning a new sorted list to listview.ItemsSource

                var sorted = this.OrderBy(x => x, comparer).ToList();

                // Per-move notifications are suppressed and replaced by a single Reset afterwards.
                _doNotNotifyCollection = true;
                for (int i = 0; i < sorted.Count; i++)
                {
                    T itemAtPosition = this[i];

                    // If positions are different, we move the item into the correct position
                    if (!itemAtPosition.Equals(sorted[i]))
                        Move(IndexOf(sorted[i]), i);
                }

                _doNotNotifyCollection = false;
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            });
        }

        /// <summary>
        /// Every change notification is dropped while Sort is running.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_doNotNotifyCollection)
            {
                return;
            }

            base.OnCollectionChanged(e);
        }

        protected override void InsertItem(int index, T item)
        {
            // When no dispatcher is registered, the change is silently dropped.
            _dispatcher.RequestMainThreadAction(() => { base.InsertItem(index, item); });
        }

        protected override void RemoveItem(int index)
        {
            _dispatcher.RequestMainThreadAction(() => { base.RemoveItem(index); });
        }

        protected override void ClearItems()
        {
            _dispatcher.RequestMainThreadAction(() => { base.ClearItems(); });
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            _dispatcher.RequestMainThreadAction(() => { base.MoveItem(oldIndex, newIndex); });
        }

        protected override void SetItem(int index, T item)
        {
            _dispatcher.RequestMainThreadAction(() => { base.SetItem(index, item); });
        }
    }
}
