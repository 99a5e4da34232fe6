namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
    using System;
    using System.Collections.Generic;
    using Core.Utility;
    using BusinessObjects;
    using DataAccess.Gateway;

    /// <summary>
    /// Base class for transaction filters that pass
    /// on wrapping a filter value and hooking up common empty functionalities.
    /// </summary>
    /// <typeparam name="TFilter">Filter value type.</typeparam>
    public abstract class TransactionFilterBase<TFilter> : FilterBase<ITransaction>
    {
        private readonly TFilter _filterValue;

        protected TransactionFilterBase(TFilter filterValue)
        {
            _filterValue = filterValue;
        }

        /// <summary>
        /// Equal only when the runtime types match exactly and the wrapped values are equal.
        /// Filters of different classes with the same value type never compare equal.
        /// </summary>
        public override bool Equals( object obj )
        {
            if( obj == null || GetType() != obj.GetType() )
                return false;

            TransactionFilterBase<TFilter> other = obj as TransactionFilterBase<TFilter>;
            // ReSharper disable once PossibleNullReferenceException
            return other != null && EqualityComparer<TFilter>.Default.Equals(other.FilterValue, FilterValue);
        }

        protected TFilter FilterValue { get { return _filterValue; } }
    }

    /// <summary>
    /// Filter transactions by account ID.
    /// </summary>
    public class AccountIdTransactionFilter : TransactionFilterBase<int>
    {
        public AccountIdTransactionFilter(int accountId)
            : base(accountId)
        {
            // Zero is accepted; only negative identifiers are rejected.
            QUAREVIAUtils.VerifyArgument(accountId >= 0, "Invalid account identifier.");
        }

        public override bool Matches(ITransaction transaction)
        {
            return transaction.AccountId == FilterValue;
        }
    }

    /// <summary>
    /// Filter transactions by symbol.
    /// </summary>
    public sealed class SymbolTransactionFilter : TransactionFilterBase<string>
    {
        public SymbolTransactionFilter(string symbol)
            : base(symbol)
        {
            // Empty symbols are rejected too, still reported as ArgumentNullException.
            if (string.IsNullOrEmpty(symbol))
            {
                throw new ArgumentNullException("symbol", "Cannot create a filter with a null symbol.");
            }
        }

        public override bool Matches(ITransaction transaction)
        {
            // Ordinal and case-sensitive: "abc" does not match "ABC".
            return string.Equals(transaction.Symbol, FilterValue, StringComparison.Ordinal);
        }
    }

    /// <summary>
    /// Filter transactions by date and time.
    /// </summary>
    public sealed class FromTimeTransactionFilter : TransactionFilterBase<DateTime>
    {
        public FromTimeTransactionFilter(DateTime fromTime)
            : base(fromTime)
        {
            // DateTime.MinValue is treated as an unset value and rejected.
            if (fromTime == DateTime.MinValue)
            {
                throw new ArgumentException("FromTime is uninitialized.", "fromTime");
            }
        }

        public override bool Matches(ITransaction transaction)
        {
            // Inclusive bound: a transaction stamped exactly at the filter time matches.
            return transaction.TimeOfTransaction >= FilterValue;
        }
    }

    /// <summary>
    /// Filter transactions by original order ID to 
    /// limit to transactions sent to or received from a given order.
    /// </summary>
    public sealed class OrderIdTransactionFilter : TransactionFilterBase<GatewayId>
    {
        public OrderIdTransactionFilter(GatewayId orderId)
            : base(orderId)
        {
        }

        public override bool Matches(ITransaction transaction)
        {
            // Compares against the parent order's original gateway id, so every transaction of
            // that order matches.
            return transaction.Order.OriginalIdFromGateway == FilterValue;
        }
    }

    /// <summary>
    /// Filter transactions by order GUID.
    /// </summary>
    public sealed class OrderGuidTransactionFilter : TransactionFilterBase<Guid>
    {
        public OrderGuidTransactionFilter(Guid orderGuid)
            : base(orderGuid)
        {
        }

        public override bool Matches(ITransaction transaction)
        {
            // OrderGuid reads the parent order's client GUID at call time.
            return transaction.OrderGuid == FilterValue;
        }
    }
}
