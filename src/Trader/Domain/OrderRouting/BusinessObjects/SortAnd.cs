/*
 * Chains two sorts so that the second one breaks ties of the first; SortOrder and GetAllSorts
 * report the combination as a single sort.
 */
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
	/// <summary>
	/// Sorts by the first sort, then, among equal items, by the second one.
	/// </summary>
	public sealed class SortAnd<T> : SortBase<T>
	{
		private readonly SortBase<T> _lhs;
		private readonly SortBase<T> _rhs;

		public SortAnd(SortBase<T> lhs, SortBase<T> rhs)
			: base(true)
		{
			_lhs = lhs;
			_rhs = rhs;
		}

		public override int Compare(T lhs, T rhs)
		{
			int result = _lhs.Compare(lhs, rhs);
			// The right sort is consulted only when the left one returns 0.
			return result != 0 ? result : _rhs.Compare(lhs, rhs);
		}

		public override SortOrder SortOrder
		{
			// The direction reported is the first sort's, even if the tie-breaker sorts the other
			// way.
			get { return _lhs.SortOrder; }
		}

		public override IEnumerable<ISort<T>> GetAllSorts()
		{
			// Nested SortAnd instances flatten left to right, mirroring how FilterAnd lists its
			// filters.
			return _lhs.GetAllSorts().Concat(_rhs.GetAllSorts());
		}
	}
}
