/*
 * Keeps keys and values in two parallel lists ordered by a comparer, with equal keys kept in
 * insertion order. Add locates the position by binary search and places the new key after any
 * equal ones; Insert puts a pair at a caller-chosen index and re-sorts only if that breaks the
 * order; Sort rebuilds both lists through Add. Enumeration yields keys, while the indexer and
 * IndexOfValue work on values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QUAREVIA.Framework.Domain.Data;

namespace QUAREVIA.Trader.Core.Utility
{
    public class SortingArrayList<TKey, TValue> : IEnumerable<TKey>
    {
        private readonly IComparer<TKey> _comparer;
        private List<TKey> _keys = new List<TKey>();
        /// <summary>
        /// Parallel to _keys: the same index pairs a key with its value, so every change must touch
        /// both lists alike.
        /// </summary>
        private IList<TValue> _values = new List<TValue>();

        public SortingArrayList(IComparer<TKey> comparer)
        {
            if (comparer == null)
            {
                throw new ArgumentNullException("comparer", "comparer is null");
            }
            _comparer = comparer;
        }

        public int Count
        {
            get { return _keys.Count; }
        }

        /// <summary>
        /// Returns the value at a position as object, not the key.
        /// </summary>
        public object this[int index]
        {
            get { return _values[index]; }
        }

        /// <summary>
        /// Returns a copy so callers cannot reorder the internal keys.
        /// </summary>
        public IList<TKey> Keys
        {
            get { return new List<TKey>(_keys); }
        }

        #region IEnumerable<T> Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<TKey> GetEnumerator()
        {
            return _keys.GetEnumerator();
        }

        #endregion IEnumerable<T> Members

        /// <summary>
        /// Returns the position used. Example: keys [1,3,3,5] and new key 3 gives index 3, so the
        /// pair lands after both existing 3s and before 5.
        /// </summary>
        public int Add(TKey newKey, TValue newValue)
        {
            int index = getInsertionIndex(newKey);
            // An index equal to Count means the key sorts last and is appended.
            if (index >= Count)
            {
                _keys.Add(newKey);
                _values.Add(newValue);
            }
            else
            {
                _keys.Insert(index, newKey);
                _values.Insert(index, newValue);
            }

            return index;
        }

        /// <summary>
        /// Accepts 0 through Count inclusive. If the new key is out of order with either neighbour
        /// the whole list is re-sorted, and the result is the first position whose value equals
        /// newValue.
        /// </summary>
        public int Insert(int index, TKey newKey, TValue newValue)
        {
            if (index < 0 || index > _keys.Count)
            {
                throw new ArgumentOutOfRangeException("index", index, "insertion index is out of list range");
            }
            _keys.Insert(index, newKey);
            _values.Insert(index, newValue);

            int resultIndex = index;
            if ((index > 0 && _comparer.Compare(newKey, _keys[index - 1]) < 0) ||
                (index < _keys.Count - 1 && _comparer.Compare(newKey, _keys[index + 1]) > 0))
            {
                Sort();
                resultIndex = IndexOfValue(newValue);
            }

            return resultIndex;
        }

        public int IndexOfValue(TValue inputValue)
        {
            return _values.IndexOf(inputValue);
        }

        public TKey GetKey(int index)
        {
            return _keys[index];
        }

        public void RemoveAt(int index)
        {
            _keys.RemoveAt(index);
            _values.RemoveAt(index);
        }

        public void Clear()
        {
            _keys.Clear();
            _values.Clear();
        }

        public override string ToString()
        {
            return new ToStringUtility(GetType()).Append("Keys", _keys).Append("Values", _values).ToString();
        }

        /// <summary>
        /// Re-adds each pair in current order; since Add places a key after its equals, equal keys
        /// keep their relative order. The new lists are assigned before the loop because Add works
        /// on the fields.
        /// </summary>
        public void Sort()
        {
            IList<TKey> keys = _keys;
            var values = _values;

            // Capacity is twice the old count, leaving room for later additions.
            _keys = new List<TKey>(2 * keys.Count);
            _values = new List<TValue>(2 * values.Count);

            for (int i = 0; i < keys.Count; i++)
            {
                Add(keys[i], values[i]);
            }
        }

        /// <summary>
        /// Requires _keys to be sorted under _comparer. BinarySearch may land on any of several
        /// equal keys, so the loop walks forward past them; a miss returns the complement of the
        /// insertion point, e.g. keys [2,4] and 3 give -2, and ~(-2) = 1.
        /// </summary>
        private int getInsertionIndex(TKey inputKey)
        {
            int index = _keys.BinarySearch(inputKey, _comparer);
            int result;
            if (index >= 0)
            {
                for (; index < _keys.Count && _comparer.Compare(inputKey, _keys[index]) == 0; index++);
                result = index;
            }
            else
            {
                result = ~index;
            }

            return result;
        }
    }

    /// <summary>
    /// Marker attribute without members, allowed once per class and not inherited.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class SupportsDelayedSortingAttribute : Attribute
    {
    }
}
