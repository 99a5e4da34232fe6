using System;
using System.Collections.Generic;
using System.ComponentModel;

using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract.Collections;

namespace QUAREVIA.Framework.Domain.Data.Collections
{
	/// <summary>
	/// Represents limited collection.
	/// </summary>
	/// <typeparam name="T">Type of the collection items.</typeparam>
	public class LimitedCollectionBase<T> : CollectionBase<T>, ILimitedReadOnlyCollection<T>
	{
		#region Fields

		private readonly Int32 _maximumCount;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="LimitedCollectionBase&lt;T&gt;" />
		/// class with specified <paramref name="maximumCount" /> and specified
		/// limitations on collection items.
		/// </summary>
		/// <param name="maximumCount">Maximum number of elements.</param>
		/// <param name="shallContainUniqueItems"><c>True</c> if collection items
		/// have to be unique; <c>false</c> otherwise.</param>
		public LimitedCollectionBase(Int32 maximumCount, Boolean shallContainUniqueItems)
			: base(shallContainUniqueItems)
		{
			// At least 1 is required, so a full collection always has a valid last index (Count -
			// 1) for overflow replacement.
			maximumCount.VerifyArgumentInRange(1, Int32.MaxValue, "maximumCount");

			_maximumCount = maximumCount;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LimitedCollectionBase&lt;T&gt;" />
		/// class with specified <paramref name="maximumCount" /> and without any
		/// limitations on collection items.
		/// </summary>
		/// <param name="maximumCount">Maximum number of elements.</param>
		public LimitedCollectionBase(Int32 maximumCount)
			: this(maximumCount, false)
		{
		}

		#endregion

		#region Events
		/// <summary>
		/// Raised before overflow is performed.
		/// </summary>
		public event EventHandler<CancelEventArgs> CancelOverflow;

		#endregion

		#region Properties

		Int32 ILimitedReadOnlyCollection<T>.MaximumCount
		{
			get
			{
				return _maximumCount;
			}
		}

		#endregion

		#region Public methods

		protected void OnCancelOverflow(CancelEventArgs args)
		{
			CancelOverflow.InvokeEventHandler(this, args);
		}

		#endregion

		#region Protected method

		/// <summary>
		/// On overflow, the item at index is replaced, or the last item when index is at or past
		/// the end, so Count stays at the maximum. With a maximum of 3 and items [a,b,c], inserting
		/// d at 3 yields [a,b,d].
		/// </summary>
		protected virtual void InsertItemOnOverflow(Int32 index, T item)
		{
			Int32 itemIndex = (index < Count) ? index : Count - 1;
			RemoveItem(itemIndex);
			// After the removal Count is below the maximum, so this call takes the ordinary insert
			// path.
			InsertItem(itemIndex, item);
		}

		protected override void InsertItem(Int32 index, T item)
		{
			// Items refused by CanAddItem are dropped silently, without raising CancelOverflow.
			if (!CanAddItem(item))
				return;

			if (Count < _maximumCount)
			{
				base.InsertItem(index, item);
				return;
			}

			// Cancel starts as false, so the new item replaces an existing one unless a handler
			// sets Cancel to drop it.
			var args = new CancelEventArgs (false);
			OnCancelOverflow(args);
			if(!args.Cancel) InsertItemOnOverflow (index, item);
		}

		/// <summary>
		/// Unlike single inserts, a bulk replacement larger than the maximum throws instead of
		/// overwriting items.
		/// </summary>
		protected override void ReplaceItems(IEnumerable<T> items)
		{
			(items.GetCount() <= _maximumCount).Verify("Number of items shall not be greater than {0}.",
					_maximumCount);

			base.ReplaceItems(items);
		}

		#endregion
	}
}
