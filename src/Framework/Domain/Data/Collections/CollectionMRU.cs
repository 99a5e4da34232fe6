namespace QUAREVIA.Framework.Domain.Data.Collections
{
    /// <summary>
    /// Implements a MRU (Most recently used) sorted collection. Insertions are performed at the top
    /// and only the most recently used items are maintained not allowing to overflow the defined
    /// maximum limit.
    /// </summary>
    public sealed class CollectionMRU<T> : LimitedCollectionBase<T>
    {
        public CollectionMRU(int maximumCount) : base(maximumCount, true) { }

        /// <summary>
        /// Sets the specified item as the most recently used item in collection.
        /// Example:
        /// For CollectionMRU { 1, 3, 2, 4 } with a limit of 4 elements, after SetMostRecentItem(2) => CollectionMRU { 2, 1, 3, 4 },
        /// after SetMostRecentItem(5) => CollectionMRU { 5, 2, 1, 3 } (the last item is dropped since we reach maximum collection size limit).
        /// </summary>
        public void SetMostRecentItem(T item)
        {
            int itemIndex = IndexOf(item);
            // If item is already in list => remove from its location
            if (itemIndex > 0)
            {
                RemoveAt(itemIndex);
            }
            // If item is not found or has just been removed => insert at the top (index 0)
            if (itemIndex != 0)
            {
                Insert(0, item);
            }
        }

        protected override void InsertItemOnOverflow(int index, T item)
        {
            // Drops the least recent item to make room.
            RemoveItem(Count - 1);
            // Count has just dropped by one, so an append at the old Count is clamped to the new
            // end.
            if (index > Count) index = Count;
            InsertItem(index, item);
        }
    }
}
