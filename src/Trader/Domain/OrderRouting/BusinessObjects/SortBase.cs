/*
 * Base for comparers that carry an ascending or descending order which can be changed. The order
 * is held in one of two shared, stateless strategy objects, picked by the constructor or by the
 * SortOrder setter. A subclass's Compare can pass its raw result through ApplyOrdering to have it
 * kept or negated. The & operator joins two sorts into a SortAnd.
 */
using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
	public abstract class SortBase<T> : ISort<T>, IComparer<T>
	{
		public abstract int Compare(T lhs, T rhs);

		protected SortBase(bool isAscending)
		{
			_orderingStrategy = isAscending ? AscendingOrderingStrategy.Instance : DescendingOrderingStrategy.Instance;
		}

		public virtual SortOrder SortOrder
		{
			get { return _orderingStrategy.SortOrder; }
			// Any value other than Ascend selects descending.
			set { _orderingStrategy = (value == SortOrder.Ascend) ? AscendingOrderingStrategy.Instance : DescendingOrderingStrategy.Instance; }
		}

		public virtual IEnumerable<ISort<T>> GetAllSorts()
		{
			// A single sort lists only itself, and combined sorts can override this to list their
			// parts.
			yield return this;
		}

		public static SortBase<T> operator &(SortBase<T> lhs, SortBase<T> rhs)
		{
			return new SortAnd<T>(lhs, rhs);
		}

		protected int ApplyOrdering(int compareResult)
		{
			return _orderingStrategy.ApplyOrdering(compareResult);
		}

		private IOrderingStrategy _orderingStrategy;

		private sealed class AscendingOrderingStrategy : IOrderingStrategy
		{
			private AscendingOrderingStrategy()
			{ }

			public int ApplyOrdering(int compareResult)
			{ return compareResult; }

			public SortOrder SortOrder
			{ get { return SortOrder.Ascend; } }

			public static readonly IOrderingStrategy Instance = new AscendingOrderingStrategy();
		}

		private sealed class DescendingOrderingStrategy : IOrderingStrategy
		{
			private DescendingOrderingStrategy()
			{ }

			/// <summary>
			/// A result of 3 becomes -3, so larger items sort first.
			/// </summary>
			public int ApplyOrdering(int compareResult)
			{ return -compareResult; }

			public SortOrder SortOrder
			{ get { return SortOrder.Descend; } }

			public static readonly IOrderingStrategy Instance = new DescendingOrderingStrategy();
		}

		private interface IOrderingStrategy
		{
			int ApplyOrdering(int compareResult);

			SortOrder SortOrder { get; }
		}
	}
}
