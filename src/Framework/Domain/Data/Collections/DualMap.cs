/*
 * Keeps a one-to-one map between keys and values that can be looked up in either direction. A
 * forward dictionary holds every pair, and a reverse dictionary holds every pair whose value is
 * non-null. The one pair whose value is null, if there is one, is kept in _nullValuePair, because
 * a dictionary cannot take null as a key. Add, Remove and Clear update all three stores together.
 * GetKey and TryGetKey answer from the reverse dictionary or from the null pair, depending on
 * whether the value is null.
 */
using QUAREVIA.Framework.Core.Utility;
using System.Collections.Generic;
using System.Diagnostics;
using QUAREVIA.Framework.Domain.DataContract.Collections;

namespace QUAREVIA.Framework.Domain.Data.Collections
{
    /// <summary>
    /// Represents two way map. Unique (one-to-to-one relation) is ensured.
    /// Chaining dictionaries with ReverseMap extension method is much more complicated and requires much more memory comparing to
    /// implementing it in one collection.
    /// </summary>
    public sealed class DualMap<TKey, TValue> : IReadOnlyDualMap<TKey, TValue>
    {
        /// <summary>
        /// Holds every pair, including one with a null value; Keys, Values and key lookups read
        /// straight from it.
        /// </summary>
        private readonly Dictionary<TKey, TValue> _keyToValueMap = new Dictionary<TKey, TValue>();
        /// <summary>
        /// Holds the same pairs reversed, except the one whose value is null.
        /// </summary>
        private readonly Dictionary<TValue, TKey> _valueToKeyMap = new Dictionary<TValue, TKey>();
        /// <summary>
        /// Represents the corresponding key for null value. Dictionary&lt;TKey, null value&gt; can't be used for such purpose as it throws exception if null key is used.
        /// </summary>
        private KeyValuePair<TValue, TKey>? _nullValuePair;

        public DualMap()
        {

        }

        public DualMap(DualMap<TKey, TValue> copyFrom)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(copyFrom, "copyFrom");
            // New dictionaries are built from the source's entries, so later adds or removes on
            // either map do not reach the other; the key and value objects themselves are shared,
            // not cloned.
            _keyToValueMap = new Dictionary<TKey, TValue>(copyFrom._keyToValueMap);
            _valueToKeyMap = new Dictionary<TValue, TKey>(copyFrom._valueToKeyMap);
            // _nullValuePair is a nullable struct, so this assignment copies the pair.
            _nullValuePair = copyFrom._nullValuePair;
        }

        #region IReadOnlyDualMap<TKey,TValue> Members

        public ICollection<TKey> Keys
        {
            [DebuggerStepThrough]
            get { return _keyToValueMap.Keys; }
        }

        public ICollection<TValue> Values
        {
            [DebuggerStepThrough]
            get { return _keyToValueMap.Values; }
        }

        public void Add(TKey key, TValue value)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(key, "key");
            QUAREVIAUtils.Verify(!_keyToValueMap.ContainsKey(key), "Specified key is already added to the map!");
            // ContainsValue is checked on the forward dictionary, so it also sees a null value,
            // which the reverse dictionary never holds; both uniqueness checks run before either
            // dictionary is changed.
            QUAREVIAUtils.Verify(!_keyToValueMap.ContainsValue(value), "Specified value is already added to the map!");
            _keyToValueMap.Add(key, value);
            // Example: after Add(1, "a") and Add(2, null), the forward map holds {1:"a", 2:null},
            // the reverse map holds {"a":1} and _nullValuePair is (null, 2).
            if (Equals(value, null))
            {
                _nullValuePair = new KeyValuePair<TValue, TKey>(value, key);
            }
            else
            {
                _valueToKeyMap.Add(value, key);
            }
        }

        public void Remove(TKey key)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(key, "key");
            TValue value;
            // A key that is not present leaves all three stores unchanged, and the forward Remove
            // below then does nothing.
            if (_keyToValueMap.TryGetValue(key, out value))
            {
                if (Equals(value, null))
                {
                    _nullValuePair = null;
                }
                else
                {
                    _valueToKeyMap.Remove(value);
                }
            }

            _keyToValueMap.Remove(key);
        }

        public TValue this[TKey key]
        {
            get { return GetValue(key); }
        }

        public TKey this[TValue value]
        {
            get { return GetKey(value); }
        }

        public TValue GetValue(TKey key)
        {
            return _keyToValueMap[key];
        }

        public TKey GetKey(TValue value)
        {
            if (!Equals(value, null))
            {
                // The dictionary indexer throws KeyNotFoundException for a non-null value that is
                // not mapped.
                return _valueToKeyMap[value];
            }
            // A null value is answered from _nullValuePair, whose Value member is the key because
            // the pair is stored value-first; with the example above, GetKey(null) returns 2.
            if (_nullValuePair != null)
            {
                return _nullValuePair.Value.Value;
            }
            throw new KeyNotFoundException("Specified value is not found in the map!");
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return _keyToValueMap.TryGetValue(key, out value);
        }

        public bool TryGetKey(TValue value, out TKey key)
        {
            if (!Equals(value, null))
            {
                return _valueToKeyMap.TryGetValue(value, out key);
            }
            if (_nullValuePair != null)
            {
                key = _nullValuePair.Value.Value;
                return true;
            }
            key = default(TKey);
            return false;
        }

        #endregion

        #region IMap<TKey,TValue> Members

        public void Clear()
        {
            _keyToValueMap.Clear();
            _valueToKeyMap.Clear();
            _nullValuePair = null;
        }

        #endregion
    }
}
