using System;

namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
    /// <summary>
    /// Describes a change of an active collection: an item added, modified or removed at an index,
    /// the whole collection changed (cleared, resorted) or its data completeness changed.
    /// </summary>
    public sealed class CollectionChangedEventArgs<T> : EventArgs
    {
        public CollectionChangedEventArgs(ChangeType changeType, T item, int index)
        {
            ChangeType = changeType;
            Item = item;
            Index = index;
        }

        /// <summary>
        /// Collection means cleared or resorted, so listeners must reread the whole collection
        /// instead of patching it by index.
        /// </summary>
        public ChangeType ChangeType { get; private set; }

        /// <summary>
        /// The item added, modified or removed; default for collection-wide changes.
        /// </summary>
        public T Item { get; private set; }

        /// <summary>
        /// Index of the item in the collection after an add or a modification, before a removal; -1 for collection-wide changes.
        /// </summary>
        public int Index { get; private set; }
    }
}
