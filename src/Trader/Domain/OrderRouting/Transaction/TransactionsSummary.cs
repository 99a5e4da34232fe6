using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using DataServerProtocol = QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction {
	/// <summary>
	/// Represents collection of transactions for some security account pair.
	/// The transactions represented typically result from order fills.
	/// </summary>
	public sealed class TransactionsSummary 
	{
		/// <summary>
		/// Holds a total amount of contracts bought as a result of transactions in transaction list
		/// </summary>
		public readonly int TotalBuyQuantity;
		/// <summary>
		/// Holds a total amount of contracts sold as a result of transactions in transaction list
		/// </summary>
		public readonly int TotalSellQuantity;

		///<summary>Creates a new instance of the TransactionsSummary class.</summary>
		///<param name="transactions">Collection of instances</param>
		public TransactionsSummary(IEnumerable<ITransaction> transactions) : this(transactions, null) {}
		///<summary>Creates a new instance of the TransactionsSummary class.</summary>
		///<param name="transactions">Collection of instances</param>
		///<param name="symbol">Specifies symbol instead of using it from the <see cref = "ITransaction.Order"/></param>
		public TransactionsSummary(IEnumerable<ITransaction> transactions, string symbol)
		{
			if (transactions == null) {
				throw new ArgumentNullException("transactions", "Trying to construct a TransactionSummary using a null collection");
			}
			TotalBuyQuantity = 0;
			TotalSellQuantity = 0;
			foreach (ITransaction tr in transactions) {
				// Only plain fills are counted. Modified, cancelled and busted fills are skipped,
				// so the totals do not reflect corrections.
				if (tr.Type != DataServerProtocol.OrderTransactionType.Fill) {
					continue;
				}
				// With a null symbol every fill is counted. Otherwise the order symbol must be
				// equal under ordinal, case-sensitive string comparison.
				if (symbol != null && symbol != tr.Order.Symbol) {
					continue;
				}

				// Any side other than Buy is added to the sell total. Example: a buy fill of 3 and
				// a sell fill of 2 give totals 3 and 2.
				if (tr.Order.Side == DataServerProtocol.OrderSide.Buy) {
					TotalBuyQuantity += tr.FillSize;
				} else {
					TotalSellQuantity += tr.FillSize;
				}
			}
		}
	}
}
