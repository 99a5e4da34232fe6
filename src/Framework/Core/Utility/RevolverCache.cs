using System;
using System.Collections;
using System.Collections.Generic;

namespace QUAREVIA.Framework.Core.Utility
{
	/// <summary>
	/// In-memory lightweight data cache with fixed capacity and no index remapping.
	/// New item will replace the oldest one if capacity exceeds.
	/// </summary>
	public class RevolverCache<T> : IList<T>
	{
		// cache array
		private T[] _internalCache;
		// size of the cache
		private int _count;
		// length of internal cache array
		private int _length;
		// first index of the list
		private int _newestItem;

		/// <summary>
		/// Initializes a new instance of the <see cref="RevolverCache{T}"/> class.
		/// </summary>
		/// <param name="length">Length of the cache.</param>
		public RevolverCache(int length)
		{
			// Starting at the length makes the first Add move the newest position to the last
			// slot, so after Adds index 0 is the newest item and Count - 1 the oldest. With length
			// 3, adding A, B and C stores them in slots 2, 1 and 0. Adding D then moves back to
			// slot 2 and overwrites A, so the list reads D, C, B.
			_length = length;
			_newestItem = _length;
			_internalCache = new T[length];
		}

		/// <summary>
		/// Maps a list index to an array slot with a single wrap. This needs 0 &lt;= index &lt;
		/// length and a newest position from 0 to length. With length 3 and the newest item in slot
		/// 2, index 1 maps to slot 0.
		/// </summary>
		private int getRealIndex(int index)
		{
			int realIndex = _newestItem + index;
			if (realIndex >= _length)
				return realIndex - _length;
			return realIndex;
		}

		private void checkIndex(int index)
		{
			if (index >= _count || index < 0)
				throw new ArgumentOutOfRangeException("index", string.Format(
					"Requested index {0} is out of range in RevolverCache, it contains only {1} items.",
					index, _count));
		}

		#region implementation for extensibility
		/// <summary>
		/// Implementation of the setting internal data for extensibility.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <param name="data">Data.</param>
		protected virtual void setData(int index, T data)
		{
			_internalCache[getRealIndex(index)] = data;
		}

		/// <summary>
		/// Implementation of the getting data from internal array for extensibility.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <returns>Data.</returns>
		protected virtual T getData(int index)
		{
			return _internalCache[getRealIndex(index)];
		}
		#endregion

		#region IList<T> Members

		/// <summary>
		/// Determines the index of a specific item in the IList.
		/// </summary>
		/// <param name="item">The object to locate in the IList.</param>
		/// <returns>
		/// The index of item if found in the list; otherwise, -1.
		/// </returns>
		public int IndexOf(T item)
		{
			// Reads the array directly, so a getData override that returns copies is bypassed and
			// the stored instances themselves are compared.
			EqualityComparer<T> comparer = EqualityComparer<T>.Default;
			for (int i = 0; i < _count; i++)
			{
				if (comparer.Equals(_internalCache[getRealIndex(i)], item))
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Inserts an item to the IList at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which item should be inserted.</param>
		/// <param name="item">The object to insert into the IList.</param>
		/// <exception cref="T:System.ArgumentOutOfRangeException">
		/// 	<paramref name="index"/> is not a valid index in the IList.
		/// </exception>
		/// <exception cref="T:System.NotSupportedException">
		/// The IList is read-only.
		/// </exception>
		public void Insert(int index, T item)
		{
			if (index > _count || index < 0)
				throw new ArgumentOutOfRangeException("index", string.Format(
				"Requested index {0} is out of range in RevolverCache, it contains only {1} items.",
				index, _count));

			// This is only possible when the cache is full and index equals Count. An item placed
			// after the oldest would fall off at once, so it is dropped.
			if (index == _length)
				return;

			// A full cache keeps its size: the oldest item, in the last position, is pushed out by
			// the shift below.
			if (_count != _length)
				_count++;

			if (index < _count - 1)
			{
				// The last slot's instance is moved to the insert position instead of being
				// discarded, so setData then writes over that instance. AssigningRevolverCache
				// relies on this to reuse the objects it already holds.
				T tmp = _internalCache[getRealIndex(_count - 1)];
				for (int i = _count - 1; i > index; i--)
					_internalCache[getRealIndex(i)] = _internalCache[getRealIndex(i - 1)];
				_internalCache[getRealIndex(index)] = tmp;
			}

            setData(index, item);

		}

		/// <summary>
		/// Removes the IList item at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the item to remove.</param>
		/// <exception cref="T:System.ArgumentOutOfRangeException">
		/// 	<paramref name="index"/> is not a valid index in the IList.
		/// </exception>
		/// <exception cref="T:System.NotSupportedException">
		/// The IList is read-only. -or-
		/// The IList has a fixed size.
		/// </exception>
		public void RemoveAt(int index)
		{
			checkIndex(index);

			// The removed instance is kept in the slot just past the new Count rather than
			// cleared, so a later write can reuse it.
			T tmp = _internalCache[getRealIndex(index)];

			for (int i = index; i < _count - 1; i++)
				_internalCache[getRealIndex(i)] = _internalCache[getRealIndex(i + 1)];

			_internalCache[getRealIndex(_count - 1)] = tmp;

			_count--;
		}

		/// <summary>
		/// Gets or sets the element at the specified index.
		/// </summary>
		/// <returns>The element at the specified index.</returns>
		/// <exception cref="T:System.ArgumentOutOfRangeException">
		/// 	<paramref name="index"/> is not a valid index in the IList.
		/// </exception>
		/// <exception cref="T:System.NotSupportedException">
		/// The property is set and the IList is read-only.
		/// </exception>
		public virtual T this[int index]
		{
			get
			{
				// An index at or past Count throws, even though that array slot may still hold an
				// old item.
				checkIndex(index);
				return getData(index);
			}
			set
			{
				checkIndex(index);
				setData(index, value);
			}
		}
		#endregion

		#region ICollection<T> Members

		/// <summary>
		/// Adds an item to the ICollection.
		/// </summary>
		/// <param name="item">The object to add to the ICollection.</param>
		/// <exception cref="T:System.NotSupportedException">
		/// The ICollection is read-only.
		/// </exception><exception cref="T:System.InvalidOperationException">The comparer throws an exception.</exception>
		public void Add(T item)
		{
			if (_count < _length)
				_count++;
			// Moving the newest position back one slot, wrapping from 0 to length - 1, makes the
			// new item index 0 and shifts every other index by one without moving any data. When
			// the cache is full, this slot held the oldest item, which is overwritten.
			_newestItem = _newestItem > 0 ? _newestItem - 1 : _length - 1;
            setData(0, item);
        }

		/// <summary>
		/// Removes all items from the ICollection.
		/// </summary>
		/// <exception cref="T:System.NotSupportedException">
		/// The ICollection is read-only.
		/// </exception>
		public void Clear()
		{
			// The array keeps its instances. Only the count and the newest position are reset, so
			// AssigningRevolverCache later assigns into those same instances.
			_count = 0;
			_newestItem = _length;
		}

		/// <summary>
		/// Gets the number of elements contained in the ICollection.
		/// </summary>
		/// <returns>The number of elements contained in the ICollection.</returns>
		public int Count
		{
			get { return _count; }
		}

		/// <summary>
		/// Determines whether the ICollection contains a specific value.
		/// </summary>
		/// <param name="item">The object to locate in the ICollection.</param>
		/// <returns>
		/// true if item is found in the ICollection; otherwise, false.
		/// </returns>
		public bool Contains(T item)
		{
			return IndexOf(item) >= 0;
		}
		/// <summary>
		/// Removes the first occurrence of a specific object from the ICollection.
		/// </summary>
		/// <param name="item">The object to remove from the ICollection.</param>
		/// <returns>true if item was removed; otherwise, false.</returns>
		public bool Remove(T item)
		{
			int index = IndexOf(item);
			if (index < 0)
				return false;
			RemoveAt(index);
			return true;
		}

		/// <summary>
		/// Gets a value indicating whether the IList is read-only.
		/// </summary>
		/// <returns>true if the IList is read-only; otherwise, false.
		///   </returns>
		public bool IsReadOnly
		{
			get { return false; }
		}

		#endregion
		#region ICollection Members

		/// <summary>
		/// Copies the elements of the ICollection to an Array, starting at a particular Array index.
		/// </summary>
		/// <param name="array">The one-dimensional Array that is the destination of the elements copied from ICollection. The Array must have zero-based indexing.</param>
		/// <param name="index">The zero-based index in array at which copying begins.</param>
		/// <exception cref="T:System.ArgumentNullException">
		/// 	<paramref name="array"/> is null.
		/// </exception>
		/// <exception cref="T:System.ArgumentOutOfRangeException">
		/// 	<paramref name="index"/> is less than zero.
		/// </exception>
		/// <exception cref="T:System.ArgumentException">
		/// 	<paramref name="array"/> is multidimensional.-or-The number of elements in the source ICollection is greater than the available space from index to the end of the destination array.</exception>
		public void CopyTo(T[] array, int index)
		{
			// Reads through getData, so AssigningRevolverCache copies clones. The array must have
			// room for Count items starting at index.
			for (int i = 0; i < _count; i++)
				array[index + i] = getData(i);
		}

		/// <summary>
		/// Gets a value indicating whether access to the ICollection is synchronized (thread safe).
		/// </summary>
		/// <returns>true if access to the ICollection is synchronized (thread safe); otherwise, false.</returns>
		public bool IsSynchronized
		{
			get { return false; }
		}

		/// <summary>
		/// Gets an object that can be used to synchronize access to the ICollection.
		/// </summary>
		/// <returns>An object that can be used to synchronize access to the ICollection.</returns>
		public object SyncRoot
		{
			get { return this; }
		}

		#endregion
		#region IEnumerable<T> Members

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.Collections.Generic.IEnumerator`1"></see> that can be used to iterate through the collection.
		/// </returns>
		public IEnumerator<T> GetEnumerator()
		{
			for (int i = 0; i < _count; i++)
			{
				// Count is re-read on each step, so items added during enumeration shift the
				// indexes without this being detected.
				yield return getData(i);
			}
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion
	}

    /// <summary>
    /// In-memory assigning lightweight data cache with fixed capacity and no index remapping.
    /// New item will replace the oldest one if capacity exceeds.
    /// </summary>
    public class AssigningRevolverCache<T> : RevolverCache<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssigningRevolverCache{T}"/> class.
        /// </summary>
        /// <param name="length">Length of the cache.</param>
        public AssigningRevolverCache(int length) : base(length) { }

        /// <summary>
        /// Implementation of the setting internal data for extensibility.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="data">Data.</param>
        protected override void setData(int index, T data)
        {
            // Once a slot holds an instance, it is never replaced: new data is assigned into the
            // existing object, and only an empty slot receives a clone. The caller's object is
            // therefore never placed in the array. T must implement IAssignable and ICloneable, or
            // these casts throw.
            T existingData = base.getData(index);

            if (existingData != null)
            {
                Domain.DataContract.IAssignable assignableData = (Domain.DataContract.IAssignable)existingData;
                assignableData.Assign(data);
            }
            else
            {
                base.setData(index, (T)((ICloneable)data).Clone());
            }
        }

        /// <summary>
        /// Implementation of the getting data from internal array for extensibility.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <returns>Data.</returns>
        protected override T getData(int index)
        {
            // Every read returns a clone, so callers can change what they get without touching the
            // cached instance.
            return (T)((ICloneable)base.getData(index)).Clone();
        }
    }
}
