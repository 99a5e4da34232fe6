using System.Diagnostics;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction {
	/// <summary>
	/// Compares two transactions, using their TransactionId property
	/// </summary>
	public sealed class TransactionByTransactionIdSort : SortBase<ITransaction> 
	{
		/// <summary>
		/// The constructor is private, so these two shared instances are the only ones. Callers
		/// pick the direction by choosing an instance.
		/// </summary>
		private static readonly SortBase<ITransaction> _ascending = new TransactionByTransactionIdSort(true);
		private static readonly SortBase<ITransaction> _descending = new TransactionByTransactionIdSort(false);

		private TransactionByTransactionIdSort(bool isAscending)
			: base(isAscending)
		{
		}

		/// <summary>
		/// Ascending transaction sort instance
		/// </summary>
		public static SortBase<ITransaction> Ascending {
			[DebuggerStepThrough]
			get { return _ascending; }
		}

		/// <summary>
		/// Descending transaction sort instance
		/// </summary>
		public static SortBase<ITransaction> Descending {
			[DebuggerStepThrough]
			get { return _descending; }
		}

        /// <summary>
        /// Compares to transactions by transaction id.
        /// </summary>
		public override int Compare(ITransaction lhs, ITransaction rhs) 
		{
			// GatewayIdComparer orders the ids, and ApplyOrdering adjusts the result for the
			// direction fixed at construction.
			return ApplyOrdering(GatewayIdComparer.Instance.Compare(lhs.TransactionId, rhs.TransactionId));
		}
	}
}
