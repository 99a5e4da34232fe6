using System;
using System.Collections;
using System.Collections.Generic;
using QUAREVIA.Trader.Domain.OrderRouting.Queries;

namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
    /// <summary>
    /// A live collection of business objects: it keeps the objects that match its filter, in the order of its sort,
    /// and follows their changes (through <see cref="BizCollectionBridge{T}"/> or a <see cref="WeakEventListenerManager{T}"/>),
    /// raising <see cref="Changed"/> for each addition, modification, removal and completeness change.
    /// </summary>
    public abstract class ActiveCollectionBase<T, K> : IActiveCollection<T>, ICollectionBridgeCallback<T>, WeakEventListenerManager<T>.IEventListener
        where T : IIdentityProvider<K>
        where K : IEquatable<K>
    {
        private readonly List<T> _items = new List<T>();
        private readonly HashSet<K> _keys = new HashSet<K>();
        private readonly ISort<T> _sort;
        private bool _dataComplete;
        private QueryBase<T> _query;

        protected ActiveCollectionBase(IFilter<T> filter, ISort<T> sort, IEnumerable<T> inputData)
        {
            Filters = filter;
            _sort = sort;
            if (inputData != null)
            {
                foreach (var item in inputData)
                {
                    if (matches(item) && _keys.Add(item.UniqueIdentifier))
                    {
                        _items.Insert(findInsertIndex(item), item);
                    }
                }
            }
            BizCollectionBridge<T>.Register(this);
        }

        protected ActiveCollectionBase(ISort<T> sort, IEnumerable<T> inputData)
            : this(null, sort, inputData)
        {
        }

        public event Action<CollectionChangedEventArgs<T>> Changed;

        public event Action DataRerequestNeeded;

        public T this[int index]
        {
            get { return _items[index]; }
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public virtual bool DataComplete
        {
            get { return _dataComplete; }
            set
            {
                if (_dataComplete == value)
                {
                    return;
                }
                _dataComplete = value;
                onChanged(ChangeType.DataComplete, default(T), -1);
            }
        }

        /// <summary>
        /// Asks the server for the data of the collection; <see cref="DataComplete"/> turns true when it has arrived.
        /// </summary>
        public abstract void RetrieveDataFromGateway();

        protected IFilter<T> Filters { get; private set; }

        /// <summary>
        /// When set, changes of the objects already in the collection are ignored (no re-sorting, no events).
        /// </summary>
        protected bool SkipModificationEvents { get; set; }

        /// <summary>
        /// Whether a modified object moves to its new sorted place at once (a delayed-sort collection waits for a resort).
        /// </summary>
        protected virtual bool RepositionOnModification
        {
            get { return true; }
        }

        protected IEnumerable<T> GetData()
        {
            return _items.ToArray();
        }

        /// <summary>
        /// Makes the collection complete when the query that brings its data completes.
        /// </summary>
        protected void SetQuery(QueryBase<T> query)
        {
            _query = query;
            query.QueryCompleted += () =>
            {
                if (ReferenceEquals(_query, query))
                {
                    DataComplete = true;
                }
            };
        }

        /// <summary>
        /// Whether the data of a newly authorized account belongs to this collection (then its data must be asked again).
        /// </summary>
        protected virtual bool IsAccountFilterMatches(int accountId)
        {
            return false;
        }

        protected void SortItems()
        {
            if (_sort == null)
            {
                return;
            }
            var sorted = new List<T>(_items.Count);
            foreach (var item in _items)
            {
                sorted.Insert(upperBound(sorted, item), item);
            }
            _items.Clear();
            _items.AddRange(sorted);
            onChanged(ChangeType.Collection, default(T), -1);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)_items.ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        void WeakEventListenerManager<T>.IEventListener.OnEvent(T value)
        {
            ((ICollectionBridgeCallback<T>)this).ProcessChangedEvent(value);
        }

        void ICollectionBridgeCallback<T>.ProcessChangedEvent(T item)
        {
            if (item == null)
            {
                return; // an answer without items (an empty order query) changes no item
            }
            var key = item.UniqueIdentifier;
            if (!matches(item))
            {
                ((ICollectionBridgeCallback<T>)this).Remove(item);
                return;
            }
            if (_keys.Add(key))
            {
                int index = findInsertIndex(item);
                _items.Insert(index, item);
                onChanged(ChangeType.Add, item, index);
                return;
            }
            if (SkipModificationEvents)
            {
                return;
            }
            int oldIndex = indexOf(key);
            _items[oldIndex] = item;
            if (RepositionOnModification)
            {
                _items.RemoveAt(oldIndex);
                oldIndex = findInsertIndex(item);
                _items.Insert(oldIndex, item);
            }
            onChanged(ChangeType.Modify, item, oldIndex);
        }

        void ICollectionBridgeCallback<T>.ProcessClear(bool rerequestData)
        {
            _items.Clear();
            _keys.Clear();
            onChanged(ChangeType.Collection, default(T), -1);
            if (rerequestData)
            {
                requestDataAgain();
            }
        }

        void ICollectionBridgeCallback<T>.Remove(T item)
        {
            var key = item.UniqueIdentifier;
            if (!_keys.Remove(key))
            {
                return;
            }
            int index = indexOf(key);
            var removed = _items[index];
            _items.RemoveAt(index);
            onChanged(ChangeType.Remove, removed, index);
        }

        void ICollectionBridgeCallback<T>.ProcessAuthorizedAccountAdded(int accountId)
        {
            if (IsAccountFilterMatches(accountId))
            {
                requestDataAgain();
            }
        }

        private void requestDataAgain()
        {
            _query = null;
            DataComplete = false;
            var handler = DataRerequestNeeded;
            if (handler != null)
            {
                handler();
            }
        }

        private bool matches(T item)
        {
            return Filters == null || Filters.Matches(item);
        }

        private int indexOf(K key)
        {
            return _items.FindIndex(item => item.UniqueIdentifier.Equals(key));
        }

        private int findInsertIndex(T item)
        {
            return _sort == null ? _items.Count : upperBound(_items, item);
        }

        /// <summary>
        /// Index after the last item that sorts before or equal to <paramref name="item"/>.
        /// </summary>
        private int upperBound(List<T> items, T item)
        {
            int low = 0;
            int high = items.Count;
            while (low < high)
            {
                int middle = (low + high) / 2;
                if (_sort.Compare(items[middle], item) <= 0)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle;
                }
            }
            return low;
        }

        private void onChanged(ChangeType changeType, T item, int index)
        {
            var handler = Changed;
            if (handler != null)
            {
                handler(new CollectionChangedEventArgs<T>(changeType, item, index));
            }
        }
    }

    /// <summary>
    /// An active collection whose objects keep their places when they change, until <see cref="Resort"/> sorts them again
    /// (their sort keys change often, as values computed from prices do).
    /// </summary>
    public abstract class DelayedSortActiveCollectionBase<T, K> : ActiveCollectionBase<T, K>, IDelayedSortActiveCollection<T>
        where T : IIdentityProvider<K>
        where K : IEquatable<K>
    {
        protected DelayedSortActiveCollectionBase(IFilter<T> filter, ISort<T> sort, IEnumerable<T> inputData)
            : base(filter, sort, inputData)
        {
        }

        protected override bool RepositionOnModification
        {
            get { return false; }
        }

        public virtual void Resort()
        {
            SortItems();
        }
    }
}
