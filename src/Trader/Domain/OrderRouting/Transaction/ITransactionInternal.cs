using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.Order;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
    /// <summary>
    /// The order manager's side of a transaction: it fills and re-keys it from the gateway data.
    /// </summary>
    internal interface ITransactionInternal : ITransaction
    {
        void ApplyTransaction(GatewayTransaction gatewayTransaction, IOrder parentOrder);
        void ApplyReferencedTransation(TransactionKey transactionKey);
        /// <summary>
        /// Changes the key of this transaction, so anything that looked it up by the old
        /// TransactionKey must use the new one.
        /// </summary>
        void SetNewTransactionKey(TransactionKey newTransactionKey);
    }
}
