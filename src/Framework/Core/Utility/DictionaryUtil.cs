using System.Collections.Generic;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Class for dictionary utils.
    /// </summary>
    public static class DictionaryUtil
    {
        #region methods

        /// <summary>
        /// Return value with specified key if any and default otherwise
        /// </summary>
        /// <typeparam name="K">The type of the dictionary key.</typeparam>
        /// <typeparam name="V">Dictionary elements type.</typeparam>
        /// <param name="collection">Dictionary to be retreived value from.</param>
        /// <param name="key">The key of the element to get.</param>
        /// <returns>Value with specified key if any and default otherwise</returns>
        public static V GetOrCreate<K, V>(IDictionary<K, V> collection, K key) where V : new()
        {
            V res;

            // A key that is present but mapped to null returns null; only a missing key yields a
            // new V.
            if (collection.TryGetValue(key, out res))
            {
                return res;
            }

            // Unlike GetOrAdd, the new V is not stored. Each miss returns a fresh instance, and
            // changes to it do not reach the dictionary.
            return new V();
        }

        /// <summary>
        /// Return value with specified key if any and default otherwise and store the default value in the collection.
        /// </summary>
        /// <typeparam name="K">The type of the dictionary key.</typeparam>
        /// <typeparam name="V">Dictionary elements type.</typeparam>
        /// <param name="collection">Dictionary to be retreived value from.</param>
        /// <param name="key">The key of the element to get.</param>
        /// <returns>Value with specified key if any and default otherwise</returns>
        public static V GetOrAdd<K, V>(IDictionary<K, V> collection, K key) where V : new()
        {
            V res;

            if (collection.TryGetValue(key, out res))
            {
                return res;
            }

            res = new V();
            // Add is reached only after TryGetValue missed, so within this call the key is absent.
            collection.Add(key, res);

            return res;
        }

        /// <summary>
        /// Return value with specified key if any and default otherwise and store the default value in the collection.
        /// </summary>
        /// <typeparam name="K">The type of the dictionary key.</typeparam>
        /// <typeparam name="V">Dictionary elements type.</typeparam>
        /// <param name="collection">Dictionary to be retreived value from.</param>
        /// <param name="key">The key of the element to get.</param>
        /// <param name="defaultValue">The default value to be add to the collection if key can't be found.</param>
        /// <returns>Value with specified key if any and default otherwise</returns>
        public static V GetOrAdd<K, V>(IDictionary<K, V> collection, K key, V defaultValue)
        {
            V res;

            if (collection.TryGetValue(key, out res))
            {
                return res;
            }

            // defaultValue is stored and returned as given, so for a reference type the caller's
            // own object becomes the entry. A null default is stored too.
            res = defaultValue;
            collection.Add(key, res);

            return res;
        }

        #endregion
    }
}
