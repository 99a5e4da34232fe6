namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
    using System;
    using QUAREVIA.Trader.Core.Utility;
    using QUAREVIA.Framework.Domain.Data;
    using QUAREVIA.Trader.DataAccess.Gateway;

    /// <summary>
    /// Transaction ID with owning account ID.
    /// </summary>
    public struct TransactionKey : IComparable<TransactionKey>, IEquatable<TransactionKey>
    {
        /// <summary>
        /// The transaction identifier.
        /// </summary>
        public readonly GatewayId TransactionId;

        /// <summary>
        /// The account ID to go with it.
        /// </summary>
        public readonly int AccountId;

        /// <summary>
        /// Create a transaction key.
        /// </summary>
        /// <param name="transactionId"></param>
        /// <param name="accountId"></param>
        public TransactionKey(GatewayId transactionId, int accountId)
        {
            // A default TransactionKey has a default TransactionId and AccountId 0.
            TransactionId = transactionId;
            AccountId = accountId;
        }

        /// <summary>
        /// Tests for key equality.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(TransactionKey other)
        {
            // Both parts must match: the same TransactionId under another account is a different
            // key.
            return other.TransactionId == TransactionId && other.AccountId == AccountId;
        }

        /// <summary>
        /// Provides a comparison mechanism. An instance is less than a compared
        /// instance if its TransactionId is less than the other, or, if the
        /// TransactionIds are equal, if its AccountId is less than the other.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(TransactionKey other)
        {
            // Note that TransactionIds are gateway ids and their comparison in the official Gateway ID Comparer.
            int compare = GatewayIdComparer.Instance.Compare(TransactionId, other.TransactionId);
            // AccountId only breaks ties. For example, two keys with equal TransactionIds and
            // accounts 3 and 5 compare as 3.CompareTo(5), which is negative.
            return compare == 0 ? AccountId.CompareTo(other.AccountId) : compare;
        }

        /// <summary>
        /// Can be useful for debugging purposes.
        /// </summary>
        /// <returns>String that contains key properties for this transaction.</returns>
        public override string ToString()
        {
            // Lists both fields by name, so two keys that differ only in account are told apart in
            // logs.
            return new ToStringUtility(GetType())
                .Append("TransactionId", TransactionId)
                .Append("AccountId", AccountId)
                .ToString();
        }
    }
}
