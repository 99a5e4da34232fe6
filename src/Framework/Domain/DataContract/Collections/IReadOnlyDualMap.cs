/*
 * Read-only two-way lookup between keys and values.
 */
using System.Collections;
using System.Collections.Generic;

namespace QUAREVIA.Framework.Domain.DataContract.Collections
{
	public interface IReadOnlyDualMap<TKey, TValue>
	{
		ICollection<TKey> Keys { get; }
		ICollection<TValue> Values { get; }
		TValue this[TKey key] { get; }
		/// <summary>
		/// When TKey and TValue are the same type the two indexers are ambiguous at the call site,
		/// so GetValue or GetKey must be used instead.
		/// </summary>
		TKey this[TValue value] { get; }
		TValue GetValue(TKey key);
		TKey GetKey(TValue value);
        bool TryGetValue(TKey key, out TValue value);
        bool TryGetKey(TValue value, out TKey key);
	}
}
