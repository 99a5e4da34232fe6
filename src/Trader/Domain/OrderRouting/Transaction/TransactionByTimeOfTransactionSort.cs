namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
    using System;

    using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

    /// <summary>
    /// Sort by time, in ascending or descending order.
    /// </summary>
    public sealed class TransactionByTimeOfTransactionSort : SortBase<ITransaction>
    {
        /// <summary>
        /// Two shared instances, one per direction; the private constructor prevents any others.
        /// </summary>
        private static readonly SortBase<ITransaction> _ascending = new TransactionByTimeOfTransactionSort(true);
        private static readonly SortBase<ITransaction> _descending = new TransactionByTimeOfTransactionSort(false);
        
        private TransactionByTimeOfTransactionSort(bool isAscending)
            : base(isAscending)
        {
        }

        /// <summary>
        /// Ascending sort.
        /// </summary>
        public static SortBase<ITransaction> Ascending
        {
            get { return _ascending; }
        }

        /// <summary>
        /// Descending sort.
        /// </summary>
        public static SortBase<ITransaction> Descending
        {
            get { return _descending; }
        }

        /// <summary>
        /// Compares two transactions for time ordering.
        /// </summary>
        public override int Compare(ITransaction lhs, ITransaction rhs)
        {
            // DateTime.Compare looks only at ticks and ignores Kind, so UTC and local times
            // compare by raw value. ApplyOrdering then applies the direction given to the base
            // constructor.
            return ApplyOrdering(DateTime.Compare(lhs.TimeOfTransaction, rhs.TimeOfTransaction));
        }
    }
}
