using System;
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract.Collections;

namespace QUAREVIA.Framework.Domain.Data.Collections
{
    using QUAREVIA.Framework.Domain.DataContract.Collections;

    /// <summary>
    /// Most generic implementation of the IReadOnlyCollection interface.
    /// For the most concrete classes this collection should be an option to implement advanced features (such as fast searching, sorting).
    /// As clients should use IReadOnlyCollection it is easy to replace internal storage.
    /// This collection bases on Collection'T. Changed behavior:
    ///     1) Items can be required to be unique.
    ///     2) The collection raises events on item operations and on replacement of its content.
    /// </summary>
    [Serializable]
    public class CollectionBase<T> : System.Collections.ObjectModel.Collection<T>, IReadOnlyCollection<T>
    {
        /// <summary>
        /// Only the bool constructor sets this; the list constructor leaves it false.
        /// </summary>
        private readonly bool _shallContainUniqueItems;

        // the base class is Serializable so there should be default ctor
        public CollectionBase() : this(false) { }

        public CollectionBase(bool shallContainUniqueItems)
        {
            _shallContainUniqueItems = shallContainUniqueItems;
        }

        public CollectionBase(IList<T> list) : base(list) { }

        #region IReadOnlyCollection<T> Members

        public event EventHandler<ItemOperationCompletedEventArgs<T>> ItemOperationCompleted;

        public event EventHandler<CollectionReplacedEventArgs> CollectionReplaced;

        public void ReplaceCollection(IEnumerable<T> items)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(items, "items");
            // Items is the wrapped list, which can be read-only when the collection was built from
            // a list.
            QUAREVIAUtils.Verify(!Items.IsReadOnly, "Collection is read-only!");
            ReplaceItems(items);
        }
        #endregion

        protected void OnItemOperationCompleted(ItemOperationCompletedEventArgs<T> args)
        {
            EventsHelper.InvokeEventHandler<ItemOperationCompletedEventArgs<T>>(ItemOperationCompleted, this, args);
        }

        protected void OnCollectionReplaced(CollectionReplacedEventArgs args)
        {
            EventsHelper.InvokeEventHandler<CollectionReplacedEventArgs>(CollectionReplaced, this, args);
        }

        /// <summary>
        /// Raises a single CollectionReplaced with the old count and no per-item events. With
        /// uniqueness on, duplicates within items are dropped and the first one is kept.
        /// </summary>
        protected virtual void ReplaceItems(IEnumerable<T> items)
        {
            int oldCount = Count;
            Items.Clear();
            foreach (var item in items)
            {
                if (CanAddItem(item))
                {
                    Items.Add(item);
                }
            }
            OnCollectionReplaced(new CollectionReplacedEventArgs(oldCount));
        }

        protected bool CanAddItem(T item)
        {
            return !_shallContainUniqueItems || !Items.Contains(item);
        }

        protected override void InsertItem(int index, T item)
        {
            // A duplicate is dropped silently, with no insert, no event and no exception.
            if (CanAddItem(item))
            {
                base.InsertItem(index, item);
                OnItemOperationCompleted(new ItemOperationCompletedEventArgs<T>(index, item, ItemOperation.Insert));
            }
        }

        protected override void RemoveItem(int index)
        {
            // Read before removal so the event can carry the removed item.
            var oldItem = base[index];
            base.RemoveItem(index);
            OnItemOperationCompleted(new ItemOperationCompletedEventArgs<T>(index, oldItem, ItemOperation.Remove));
        }

        protected override void SetItem(int index, T item)
        {
            var oldItem = base[index];
            if (_shallContainUniqueItems)
            {
                int existingIndex = Items.IndexOf(item);
                // Putting an item back at its own index is allowed; a copy at another index makes
                // the set a silent no-op.
                if (existingIndex >= 0 && existingIndex != index)
                {
                    return;
                }
            }
            base.SetItem(index, item);
            OnItemOperationCompleted(new ItemOperationCompletedEventArgs<T>(index, item, ItemOperation.Replace, oldItem));
        }

        protected override void ClearItems()
        {
            int oldCount = Count;
            base.ClearItems();
            // Clearing is reported as a replacement, not as one removal per item.
            OnCollectionReplaced(new CollectionReplacedEventArgs(oldCount));
        }
    }
}
