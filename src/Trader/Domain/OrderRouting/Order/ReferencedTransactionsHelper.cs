/*
 * Routes a reference between two transactions to one of them: it looks up the transaction that the
 * incoming one references, and failing that checks whether the incoming one is itself referenced
 * by another. When neither lookup succeeds, nothing is done.
 */
using QUAREVIA.Trader.Domain.OrderRouting.Transaction;
using System.Collections.Generic;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    internal static class ReferencedTransactionsHelper
    {
        public static void ApplyTransactionByReferenceTransactionId(IDictionary<TransactionKey, ITransaction> transactionsByKey,
                                                                    IDictionary<TransactionKey, ITransaction> transactionsByReferencedKey,
                                                                    ITransaction transaction)
        {
            // The key pairs the reference id with the incoming transaction's account id, so a
            // reference is matched only within the same account.
            var referenceTransactionKey = new TransactionKey(transaction.ReferenceTransactionId, transaction.AccountId);
            ITransaction referencedTransaction;
            // When both conditions hold, only this first branch runs.
            if (transactionsByKey.TryGetValue(referenceTransactionKey, out referencedTransaction))
                ((ITransactionInternal) referencedTransaction).ApplyReferencedTransation(referenceTransactionKey);// referenced transaction exists
            else if (transactionsByReferencedKey.ContainsKey(transaction.UniqueIdentifier))
                ((ITransactionInternal) transaction).ApplyReferencedTransation(transaction.UniqueIdentifier); // the transaction is a referenced transaction for someone 
        }   
    }
}
