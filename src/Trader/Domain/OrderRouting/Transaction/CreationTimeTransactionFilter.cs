using System;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction {
	/// <summary>
	/// Filters transactions by transaction creation time
	/// </summary>
	public sealed class CreationTimeTransactionFilter : TransactionFilterBase<DateTime>
	{
		/// <summary>
		/// Creates a new instance of <see cref="CreationTimeTransactionFilter"/> class.
		/// </summary>
		/// <param name="fromTime">A DateTime parameter of the filter value, i.e. the border of the transactions
		/// </param>
		public CreationTimeTransactionFilter(DateTime fromTime)
			: base(fromTime)
		{
			// MinValue counts as unset, because as a border it would match every transaction.
			if(fromTime == DateTime.MinValue)
			{
				throw new ArgumentException("fromTime is uninitialized.", nameof(fromTime));
			}
		}

		/// <summary>
		/// Tests whether the transaction matches this filter
		/// </summary>
		public override bool Matches(ITransaction transaction)
		{
			// The border is inclusive, and both timestamps must reach it. One earlier timestamp
			// excludes the transaction.
			return transaction.TimeOfCreation >= FilterValue &&
				transaction.TimeOfTransaction >= FilterValue;
		}
	}
}
