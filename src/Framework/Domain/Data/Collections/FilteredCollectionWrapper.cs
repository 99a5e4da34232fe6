/*
 * Presents a live filtered view over a read-only collection by storing only the indices of wrapped
 * items that pass a predicate, kept in ascending order. The constructor filters every item, then
 * subscribes to the wrapped collection's replace and item-operation events; each insert, replace
 * or remove there is translated into filtered positions and re-raised from this wrapper.
 * ApplyFilter either rebuilds the whole index list, raising CollectionReplaced, or only drops
 * entries that no longer match, so items that now match are not added. Dispose unsubscribes,
 * clears the indices and raises CollectionReplaced, after which members calling checkDisposed
 * throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract.Collections;

namespace QUAREVIA.Framework.Domain.Data.Collections
{
    public sealed class FilteredCollectionWrapper<T>: QUAREVIA.Framework.Domain.DataContract.Collections.IReadOnlyCollection<T>, IEnumerable<T>, IDisposable
    {
        private QUAREVIA.Framework.Domain.DataContract.Collections.IReadOnlyCollection<T> _wrappedCollection;
        private Predicate<T> _filter;

        /// <summary>
        /// Indices into the wrapped collection, in ascending order; the position of an entry here
        /// is its filtered index. Example: wrapped [a, b, c, d] with b and d matching gives [1, 3].
        /// </summary>
        private readonly List<Int32> _filteredIndices = new List<Int32>();

        #region Constructors
        public FilteredCollectionWrapper(QUAREVIA.Framework.Domain.DataContract.Collections.IReadOnlyCollection<T> wrappedCollection)
        {
            _wrappedCollection = wrappedCollection.EnsureArgumentNotNull("wrappedCollection");
            filterAllItems();
            _wrappedCollection.CollectionReplaced += wrappedCollectionReplaced;
            _wrappedCollection.ItemOperationCompleted += wrappedCollectionItemOperationCompleted;
        }
        #endregion

        #region Public methods
        public void ApplyFilter(Predicate<T> filter, Boolean toFilterAllItems)
        {
            checkDisposed();

            // A null filter makes isMatched accept every item.
            _filter = filter;
            if (toFilterAllItems)
            {
                filterAllItems();
            }
            else
            {
                updateFilteredItems();
            }
        }

        #endregion

        #region Events
        public event EventHandler<ItemOperationCompletedEventArgs<T>> ItemOperationCompleted;

        public event EventHandler<CollectionReplacedEventArgs> CollectionReplaced;
        #endregion

        #region Private methods
        private void checkDisposed()
        {
            if (_wrappedCollection == null)
                throw new ObjectDisposedException("The instance of filtered collection wrapper is disposed.");
        }
        private void onFilteredCollectionReplaced(Int32 oldItemsCount)
        {
            CollectionReplaced.InvokeEventHandler(this, new CollectionReplacedEventArgs(oldItemsCount));
        }

        private void onFilteredCollectionItemOperationCompleted(ItemOperationCompletedEventArgs<T> args)
        {
            ItemOperationCompleted.InvokeEventHandler(this, args);
        }

        private void filterAllItems()
        {
            // The old count is captured before clearing so CollectionReplaced can report how many
            // items the view had.
            var oldItemsCount = _filteredIndices.Count;
            _filteredIndices.Clear();

            for (var i = 0; i < _wrappedCollection.Count; i++)
            {
                T item = _wrappedCollection[i];

                if (isMatched(item))
                {
                    _filteredIndices.Add(i);
                }
            }

            onFilteredCollectionReplaced(oldItemsCount);
        }

        private void updateFilteredItems()
        {
            // Walks backwards so that removing entry i does not shift the entries still to be
            // visited; each removal raises a Remove event with its filtered position.
            for (var i = _filteredIndices.Count - 1; i >= 0; i--)
            {
                T item = this[i];

                if (!isMatched(item))
                {
                    removeAt(i, item);
                }
            }
        }

        private void wrappedCollectionReplaced(object sender, EventArgs e)
        {
            filterAllItems();
        }

        /// <summary>
        /// Adds offset to every stored index strictly greater than threshold, keeping stored
        /// indices aligned after the wrapped collection grows or shrinks.
        /// </summary>
        private void shiftFilteredIndices(Int32 threshold, Int32 offset)
        {
            for (var i = 0; i < _filteredIndices.Count; i++)
            {
                var itemIndex = _filteredIndices[i];
                if (itemIndex > threshold)
                {
                    _filteredIndices[i] = itemIndex + offset;
                }
            }
        }

        /// <summary>
        /// Returns the first filtered position whose stored index exceeds index, or the end of the
        /// list, which keeps the list sorted. Example: with [1, 3] and index 2 the result is 1.
        /// </summary>
        private Int32 getInsertionIndex(Int32 index)
        {
            Int32 searchIndex = _filteredIndices.FindIndex(filteredIndex => filteredIndex > index);
            return searchIndex == -1 ? _filteredIndices.Count : searchIndex;
        }

        private void wrappedCollectionItemOperationCompleted(
            object sender,
            ItemOperationCompletedEventArgs<T> e)
        {
            switch (e.Operation)
            {
                case ItemOperation.Insert:
                    insert(e.Index, e.Item);
                    break;
                case ItemOperation.Replace:
                    replace(e.Index, e.Item, e.OldItem);
                    break;
                case ItemOperation.Remove:
                    remove(e.Index, e.Item);
                    break;
            }
        }

        private Boolean isMatched(T item)
        {
            return _filter == null || _filter(item);
        }

        private void insert(Int32 index, T item)
        {
            // Threshold index - 1 moves every entry at index or above up by one, because the new
            // item now occupies that wrapped slot. Example: [1, 3] with an insert at 3 becomes [1,
            // 4]; if the item matches, it goes in at filtered position 1, giving [1, 3, 4], and
            // Insert is raised with index 1.
            shiftFilteredIndices(index - 1, 1);

            if (!isMatched(item))
                return;

            var insertionIndex = getInsertionIndex(index);

            _filteredIndices.Insert(insertionIndex, index);

            onFilteredCollectionItemOperationCompleted(
                new ItemOperationCompletedEventArgs<T>(
                    insertionIndex,
                    item,
                    ItemOperation.Insert));
        }

        private void replace(Int32 index, T item, T oldItem)
        {
            // A replace keeps the wrapped position, so no shifting is needed; the cases are: newly
            // matching becomes Insert, untracked and not matching is ignored, tracked but no
            // longer matching becomes Remove with the old item, still matching stays Replace.
            var filteredIndex = _filteredIndices.IndexOf(index);

            if (filteredIndex == -1 && isMatched(item))
            {
                filteredIndex = getInsertionIndex(index);
                _filteredIndices.Insert(filteredIndex, index);
                onFilteredCollectionItemOperationCompleted(
                    new ItemOperationCompletedEventArgs<T>(filteredIndex, item, ItemOperation.Insert));
                return;
            }

            if (filteredIndex == -1)
                return;

            if (!isMatched(item))
            {
                removeAt(filteredIndex, oldItem);
            }
            else
            {
                onFilteredCollectionItemOperationCompleted(
                    new ItemOperationCompletedEventArgs<T>(
                        filteredIndex,
                        item,
                        ItemOperation.Replace,
                        oldItem));
            }
        }

        private void remove(Int32 index, T item)
        {
            // The lookup must precede the shift, which changes stored values. Example: [1, 3, 4]
            // with wrapped index 3 removed: filteredIndex is 1, shifting gives [1, 3, 3] since the
            // entry equal to the threshold is untouched, and removeAt(1) leaves [1, 3].
            var filteredIndex = _filteredIndices.IndexOf(index);
            shiftFilteredIndices(index, -1);

            if (filteredIndex != -1)
            {
                removeAt(filteredIndex, item);
            }
        }

        private void removeAt(Int32 i, T item)
        {
            // Every removal path ends here, so each one raises a Remove event carrying the
            // filtered position.
            _filteredIndices.RemoveAt(i);

            onFilteredCollectionItemOperationCompleted(
                new ItemOperationCompletedEventArgs<T>(
                    i,
                    item,
                    ItemOperation.Remove));
        }

        #endregion

        #region IReadOnlyCollection<T> Members
        public T this[Int32 index]
        {
            get
            {
                // Maps a filtered position to its wrapped index; an out-of-range position throws
                // from the list.
                var realIndex = _filteredIndices[index];
                return _wrappedCollection[realIndex];
            }
        }
        #endregion

        int QUAREVIA.Framework.Domain.DataContract.Collections.IReadOnlyCollection<T>.IndexOf(T item)
        {
            // Linear search using Equals over the filtered view; returns the first matching
            // filtered position, or -1.
            for (int i = 0; i < _filteredIndices.Count; i++)
            {
                if (Equals(this[i], item))
                    return i;
            }
            return -1;
        }
        #region ICollection Members
        void ICollection.CopyTo(Array array, Int32 index)
        {
            ((ICollection)new List<T>(this)).CopyTo(array, index);
        }

        Int32 ICollection.Count
        {
            get
            {
                return _filteredIndices.Count;
            }
        }

        Boolean ICollection.IsSynchronized
        {
            get
            {
                checkDisposed();
                return _wrappedCollection.IsSynchronized;
            }
        }

        Object ICollection.SyncRoot
        {
            get
            {
                checkDisposed();
                return _wrappedCollection.SyncRoot;
            }
        }
        #endregion

        #region IEnumerable Members
        IEnumerator IEnumerable.GetEnumerator() 
		{
			return GetEnumerator();
		}

		public IEnumerator<T> GetEnumerator() 
        {
            // Items are read from the wrapped collection lazily, one per stored index, as
            // enumeration proceeds.
            foreach ( var filteredIndex in _filteredIndices )
            {
                yield return _wrappedCollection[filteredIndex];
            }
        }        
        #endregion

        #region IDisposable Members
        void IDisposable.Dispose()
        {
            
            // Repeated Dispose calls return here without raising events again.
            if (_wrappedCollection == null)
                return;

            _wrappedCollection.CollectionReplaced -= wrappedCollectionReplaced;
            _wrappedCollection.ItemOperationCompleted -= wrappedCollectionItemOperationCompleted;
            _wrappedCollection = null;
            _filter = null;

            var filteredIndicesCount = _filteredIndices.Count;
            _filteredIndices.Clear();
            // Raised after clearing, so handlers see an empty view together with the count it had
            // before.
            onFilteredCollectionReplaced(filteredIndicesCount);
        }
        #endregion
    }
}
