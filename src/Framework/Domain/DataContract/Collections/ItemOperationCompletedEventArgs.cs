/*
 * Immutable event data for an operation on one collection item: its index, the item, the previous
 * item and the kind of operation.
 */
using System;

namespace QUAREVIA.Framework.Domain.DataContract.Collections
{
    public class ItemOperationCompletedEventArgs<T> : EventArgs
    {
        public readonly int Index;
        public readonly T Item;     
        public readonly T OldItem;
        public readonly ItemOperation Operation;

        /// <summary>
        /// When no old item is given, the item itself is stored as OldItem, so the two are equal.
        /// </summary>
        public ItemOperationCompletedEventArgs(int index, T item, ItemOperation operation)
            : this(index, item, operation, item)
        {
        } // ctor()

        public ItemOperationCompletedEventArgs(int index, T item, ItemOperation operation, T oldItem)
        {
            Index = index;
            Item = item;
            Operation = operation;
            OldItem = oldItem;
        } // ctor()
    } // class ItemOperationCompletedEventArgs   
} // namespace QUAREVIA.Framework.Domain.DataContract.Collections
