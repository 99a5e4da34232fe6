/*
 * Stores instrument enablements in two levels: a dictionary sorted by an integer key (account id
 * or FCM id, chosen by the subclass the factory methods return) maps to a list kept in ordinal
 * order by symbol name and searched by binary search. AddOrUpdate gets the key through
 * GetKeyForItem, creates the per-key list on demand, then replaces the entry with the same symbol
 * or inserts it in order. AddKey can register a key with an empty list; EmptyNodes reports such
 * keys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;

namespace QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement
{
	abstract class InstrumentEnablementsSet
	{
		public IEnumerable<InstrumentEnablement> Values
		{
			// Yields keys in ascending order and, within each key, symbols in ordinal order; it is
			// evaluated lazily over live storage.
			get { return _storage.Values.SelectMany(collection => collection.Values); }
		}

		public IEnumerable<int> EmptyNodes
		{
			get
			{
				// Lazy as well, so it must be fully enumerated before Remove or AddKey changes the
				// storage.
				return _storage.Where(pair => pair.Value.IsEmpty).Select(pair => pair.Key);
			}
		}

		/// <summary>
		/// Counts keys, not enablements, so a set holding only keys added through AddKey is still
		/// not empty.
		/// </summary>
		public bool IsNotEmpty { get { return _storage.Count != 0; } }

		public bool TryGetValue(int accountOrFcmId, string symbolName, out InstrumentEnablement instrumentEnablement)
		{
			InstrumentEnablementCollection collection;
			if (_storage.TryGetValue(accountOrFcmId, out collection))
			{
				return collection.TryGetValue(symbolName, out instrumentEnablement);
			}
			instrumentEnablement = null;
			return false;
		}

		public void AddOrUpdate(InstrumentEnablement instrumentEnablement)
		{
			int key = GetKeyForItem(instrumentEnablement);
			InstrumentEnablementCollection collection;
			if (!_storage.TryGetValue(key, out collection))
			{
				collection = new InstrumentEnablementCollection();
				_storage.Add(key, collection);
			}
			collection.AddOrUpdate(instrumentEnablement);
		}

		protected abstract int GetKeyForItem(InstrumentEnablement instrumentEnablement);

		public void Clear() { _storage.Clear(); }

		public bool Remove(int key) { return _storage.Remove(key); }

		public bool Contains(int key) { return _storage.ContainsKey(key); }

		public void AddKey(int key)
		{
			// An existing key keeps its list untouched.
			if (_storage.ContainsKey(key)) { return; }
			_storage.Add(key, new InstrumentEnablementCollection());
		}

		/// <summary>
		/// SortedList keeps keys ascending; each insert shifts later entries.
		/// </summary>
		private readonly IDictionary<int, InstrumentEnablementCollection> _storage = new SortedList<int, InstrumentEnablementCollection>();

		#region Nested types

		private sealed class InstrumentEnablementCollection
		{
			public bool TryGetValue(string symbolName, out InstrumentEnablement instrumentEnablement)
			{
				// KeyWrapper lets a bare symbol name be compared with the stored entries through
				// the same comparer.
				int index = _list.BinarySearch(new KeyWrapper(symbolName), KeyComparer.Instance);
				if (index >= 0)
				{
					// The cast holds because the outer AddOrUpdate is the only place entries are
					// added, and it passes InstrumentEnablement instances.
					instrumentEnablement = (InstrumentEnablement)_list[index];
					return true;
				}
				instrumentEnablement = null;
				return false;
			}

			public void AddOrUpdate(ICompareKey<string> instrumentEnablement)
			{
				int index = _list.BinarySearch(instrumentEnablement, KeyComparer.Instance);
				if (index >= 0)
				{
					_list[index] = instrumentEnablement;
				}
				else
				{
					// A miss returns the complement of the insertion point: in ["A","C"],
					// searching "B" returns -2, and ~(-2) = 1 inserts it between them, keeping the
					// list sorted for later searches.
					_list.Insert(~index, instrumentEnablement);
				}
			}

			public IEnumerable<InstrumentEnablement> Values { get { return _list.Cast<InstrumentEnablement>(); } }

			public bool IsEmpty { get { return _list.Count == 0; } }

			#region Nested types

			[DebuggerStepThrough]
			private struct KeyWrapper : ICompareKey<string>
			{
				public KeyWrapper(string value) { _value = value; }

				public string Key { get { return _value; } }

				#region Private fields

				private readonly string _value;

				#endregion
			}

			[DebuggerStepThrough]
			private sealed class KeyComparer : IComparer<ICompareKey<string>>
			{
				public static readonly IComparer<ICompareKey<string>> Instance = new KeyComparer();

				public int Compare(ICompareKey<string> x, ICompareKey<string> y)
				{
					// Ordinal comparison is case-sensitive by character code, so "Z" sorts before
					// "a" and lookups must use the exact stored casing.
					return string.Compare(x.Key, y.Key, StringComparison.Ordinal);
				}
			}

			#endregion

			private readonly List<ICompareKey<string>> _list = new List<ICompareKey<string>>();
		}

		/// <summary>
		/// Groups enablements by AccountId.
		/// </summary>
		private sealed class InstrumentEnablementsSetByAccountId : InstrumentEnablementsSet
		{
			protected override int GetKeyForItem(InstrumentEnablement instrumentEnablement)
			{
				return instrumentEnablement.AccountId;
			}
		}

		/// <summary>
		/// Groups enablements by FcmId.
		/// </summary>
		private sealed class InstrumentEnablementsSetByFcmId : InstrumentEnablementsSet
		{
			protected override int GetKeyForItem(InstrumentEnablement instrumentEnablement)
			{
				return instrumentEnablement.FcmId;
			}
		}

		#endregion

		#region Constructors

		public static InstrumentEnablementsSet CreateInstrumentEnablementsSetByAccountId()
		{
			return new InstrumentEnablementsSetByAccountId();
		}

		public static InstrumentEnablementsSet CreateInstrumentEnablementsSetByFcmId()
		{
			return new InstrumentEnablementsSetByFcmId();
		}

		#endregion
	}
}
