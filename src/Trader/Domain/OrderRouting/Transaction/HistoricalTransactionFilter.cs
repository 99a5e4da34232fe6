using DataServerProtocol = QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction {
	/// <summary>
	/// Fitlers historical transactions
	/// </summary>
	public sealed class HistoricalTransactionFilter : TransactionFilterBase<bool> 	{
		/// <summary>
		/// Initializes a new instance of the <see cref = "HistoricalTransactionFilter"/> class
		/// </summary>
		/// <param name = "isHistorical">Set the parameter to true, to see only historical transactions. Set the parameter 
		/// to false to see only non-historical (intraday) transactions.</param>
		public HistoricalTransactionFilter(bool isHistorical) 
			: base(isHistorical)
		{
		}

		/// <summary>
		/// Tests whether the transaction matches this filter
		/// </summary>
		public override bool Matches ( ITransaction transaction ) 
		{
			// The flag must match exactly: true keeps only historical transactions, false only
			// intraday ones. No value keeps both.
			return transaction.IsHistorical == FilterValue;
		}
	}
}
