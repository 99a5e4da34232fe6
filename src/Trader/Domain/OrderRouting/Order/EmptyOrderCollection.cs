/*
 * Shared order collection that is always empty. The constructor is private, one instance is
 * created statically and exposed through Instance, and every member reports an empty, complete
 * data set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    public sealed class EmptyOrderCollection : IActiveCollection<IOrder>
    {
        private static readonly IActiveCollection<IOrder> _instance = new EmptyOrderCollection();

        private EmptyOrderCollection() { }

        public static IActiveCollection<IOrder> Instance
        {
            get { return _instance; }
        }

        public IOrder this[int index]
        {
            // No index is valid while Count is zero, so every index throws.
            get { throw new IndexOutOfRangeException(); }
        }

        public bool DataComplete
        {
            // Reports complete because this collection has no data to load.
            get { return true; }
        }

        public int Count
        {
            get { return 0; }
        }

        /// <summary>
        /// Neither event is raised anywhere in this class, so handlers added to them are never
        /// called.
        /// </summary>
        public event Action<CollectionChangedEventArgs<IOrder>> Changed;

        public event Action DataRerequestNeeded;

        public IEnumerator<IOrder> GetEnumerator()
        {
            yield break;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            yield break;
        }
    }
}
