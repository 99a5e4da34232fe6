using System.Linq;
using DataServerProtocol = QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction {
	/// <summary>
	/// Filters actual order fills – fills, which has not gone thru some corrections, e.g. deleted, modified
	/// </summary>
	public sealed class ActualFillTransactionFilter : TransactionFilterBase<bool>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref = "ActualFillTransactionFilter"/> class 
		/// </summary>
		public ActualFillTransactionFilter()
			: base(true)
		{
		}

		/// <summary>
		/// Tests whether the transaction matches this filter
		/// </summary>
		public override bool Matches(ITransaction transaction)
		{
			// Cancelled and busted fills are never counted as actual fills.
			if (transaction.Type != DataServerProtocol.OrderTransactionType.Fill && transaction.Type != DataServerProtocol.OrderTransactionType.FillModified)
			{
				return false;
			}
			// A fill with no legs carries no quantity to use, so it is excluded.
			if (transaction.TransactionLegs.Count() == 0)
			{
				return false;
			}
			// A transaction that references another one is taken as a correction and excluded.
			return (!transaction.HasReferencedTransaction);
		}
	}
}
