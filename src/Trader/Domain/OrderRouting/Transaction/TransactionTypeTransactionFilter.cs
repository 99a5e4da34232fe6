using System;
using QUAREVIA.Trader.Core.Utility;
using DataServerProtocol = QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction {
	/// <summary>
	/// Fitlers transactions using their TransactionType property. 
	/// </summary>
	public sealed class TransactionTypeTransactionFilter : TransactionFilterBase<DataServerProtocol.TransactionType>
	{
		///<summary>
		/// Initializes a new instance of the <see cref="TransactionTypeTransactionFilter"/> class
		///</summary>
		///<param name="type">This filter will filter the transactions to show only transactions of
		///type selected by this paramater</param>
		public TransactionTypeTransactionFilter ( DataServerProtocol.TransactionType type)
			: base ( type )
		{
			// Only these four values are accepted, so the default branch in Matches is reached
			// only through an unlisted enum value.
			QUAREVIAUtils.VerifyArgument(
			    type == DataServerProtocol.TransactionType.Fill ||
			    type == DataServerProtocol.TransactionType.Exception ||
			    type == DataServerProtocol.TransactionType.Acknowledgement ||
			    type == DataServerProtocol.TransactionType.NewFill,
			    "Unsupported TransactionType value for filtering."
			);
		}

		///<summary>
		/// Tests whether the transaction machest this filter
		///</summary>
		public override bool Matches(ITransaction transaction)
		{
			switch (FilterValue) {
				// Fill is the broad category: modified, cancelled and busted fills all match.
				// NewFill below matches plain fills only.
				case DataServerProtocol.TransactionType.Fill:
					return transaction.Type == DataServerProtocol.OrderTransactionType.Fill ||
					       transaction.Type == DataServerProtocol.OrderTransactionType.FillModified ||
					       transaction.Type == DataServerProtocol.OrderTransactionType.FillCancelled ||
					       transaction.Type == DataServerProtocol.OrderTransactionType.FillBusted;
				case DataServerProtocol.TransactionType.Exception:
					// FillBusted is also listed under Fill, so a busted fill matches both the Fill
					// and the Exception filter.
					return transaction.Type == DataServerProtocol.OrderTransactionType.RejectedByGateway ||
					       transaction.Type == DataServerProtocol.OrderTransactionType.InTransitTimeout ||
					       transaction.Type == DataServerProtocol.OrderTransactionType.RejectedByFCM ||
					       transaction.Type == DataServerProtocol.OrderTransactionType.Expired ||
					       transaction.Type == DataServerProtocol.OrderTransactionType.ModifyRejected ||
					       transaction.Type == DataServerProtocol.OrderTransactionType.CancelRejected ||
					       transaction.Type == DataServerProtocol.OrderTransactionType.DisconnectedLiffeDisconnect ||
					       transaction.Type == DataServerProtocol.OrderTransactionType.FillBusted ||
						   transaction.Type == DataServerProtocol.OrderTransactionType.LinkedChangeRejected;
				case DataServerProtocol.TransactionType.Acknowledgement:
					return transaction.Type == DataServerProtocol.OrderTransactionType.AckPlaced ||
					       transaction.Type == DataServerProtocol.OrderTransactionType.AckCancelled ||
					       transaction.Type == DataServerProtocol.OrderTransactionType.AckModified;
				case DataServerProtocol.TransactionType.NewFill:
					// Narrower than Fill: modified, cancelled and busted fills do not match.
					return transaction.Type == DataServerProtocol.OrderTransactionType.Fill;
				default:
					//Should never fall here, unless someone added one more type to DataServerProtocol.TransactionType
					return false;
			}
		}
	}
}
