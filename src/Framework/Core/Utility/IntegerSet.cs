using System;
using System.Collections;

namespace QUAREVIA.Framework.Core.Utility
{
	/// <summary>
	/// Represent container that keeps sequence of signed integer values and garantees
	/// accending order without duplication.
	/// Optimized for storing of relatively small number of values.
	/// </summary>
	public class IntegerSet : ICollection
	{
		private const int DEFAULT_CAPACITY = 16;
		private int[] _list;
		/// <summary>
		/// Slots [0, _size) are kept strictly ascending with no duplicates; find relies on this for
		/// its binary search.
		/// </summary>
		private int _size;

		/// <summary>
		/// Creates new instance of IntegerSet with defalut capacity.
		/// </summary>
		public IntegerSet()
			: this(DEFAULT_CAPACITY)
		{
		}

		/// <summary>
		/// Creates new instance of IntegerSet.
		/// </summary>
		/// <param name="capacity">Initial capacity</param>
		public IntegerSet(int capacity)
		{
			// A capacity of zero is allowed, and the first Add then grows the array to 2.
			if (capacity < 0)
				throw new ArgumentException("Should be greater or equal to 0.", "capacity");
			
			_list = new int[capacity];
			_size = 0;
		}

		/// <summary>
		/// Add value to the set keeping ascending order.
		/// </summary>
		/// <param name="value">Value to add</param>
		public bool Add(int value)
		{
			int index = find(value);
			if (index >= 0)
				return false;
			
			// When the value is missing, BinarySearch returns the complement of the insertion
			// point. For example, in {1, 5}, Add(3) gets -2, and ~(-2) = 1.
			index = ~index;
			if (_list.Length == _size)
			{
				// Capacity doubles when full, e.g. 16 becomes 32. An empty array grows to 2
				// because doubling zero would not make room.
				int[] newList = new int[_size > 0 ? 2 * _size : 2];
				if (index > 0)
					Array.Copy(_list, newList, index);
				newList[index] = value;
				if (_size > index)
					Array.Copy(_list, index, newList, index + 1, _size - index);
				_list = newList;
			}
			else
			{
				// The tail is shifted right by one before the new value overwrites the freed slot.
				if (_size > index)
					Array.Copy(_list, index, _list, index + 1, _size - index);
				_list[index] = value;
			}
			_size++;
			return true;
		}

		/// <summary>
		/// Check if set contains provided value.
		/// </summary>
		/// <param name="value">Value to find</param>
		public bool Contains(int value)
		{
			return find(value) >= 0;
		}

		/// <summary>
		/// Removes value from the set.
		/// </summary>
		/// <param name="value">Value to remove</param>
		public bool Delete(int value)
		{
			int index = find(value);
			if (index >= 0)
			{
				// The tail is shifted left over the removed slot. When the last element is
				// removed, zero items are copied.
				Array.Copy(_list, index + 1, _list, index, _size - index - 1);
				// The vacated slot is reset to zero; slots at or beyond _size are never read.
				_list[_size - 1] = 0;
				_size--;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Clear set reseting it to initial state with zero count of elements.
		/// </summary>
		public void Clear()
		{
			Array.Clear(_list, 0, _size);
			_size = 0;
		}

		/// <summary>
		/// Count of elements in the set.
		/// </summary>
		public int Count
		{
			get { return _size; }
		}

		/// <summary>
		/// Is set synchronized.
		/// </summary>
		public bool IsSynchronized
		{
			get { return false; }
		}

		/// <summary>
		/// Sync root.
		/// </summary>
		public object SyncRoot
		{
			get { return this; }
		}

		/// <summary>
		/// Make a copy of the set.
		/// </summary>
		/// <param name="array">Destination array.</param>
		/// <param name="index">Index in the destination array at which copying begins.</param>
		public void CopyTo(Array array, int index)
		{
			Array.Copy(_list, 0, array, index, _size);
		}

		/// <summary>
		/// Get enumerator.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator()
		{
			// The enumerator keeps no version check, so an Add or Delete during enumeration is not
			// detected.
			for (int i = 0; i < _size; i++)
				yield return _list[i];
		}

		private int find(int value)
		{
			return Array.BinarySearch(_list, 0, _size, value);
		}
	}
}
