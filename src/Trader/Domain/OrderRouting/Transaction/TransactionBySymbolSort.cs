namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
    using BusinessObjects;

    /// <summary>
    /// Sort by symbol.
    /// </summary>
    public sealed class TransactionBySymbolSort : SortBase<ITransaction>
    {
        /// <summary>
        /// Single shared instance; the private constructor keeps it the only one, and it is always
        /// ascending.
        /// </summary>
        private static readonly SortBase<ITransaction> _instance = new TransactionBySymbolSort();

        private TransactionBySymbolSort()
            : base(true)
        {
        }

        /// <summary>
        /// Ascending sort.
        /// </summary>
        public static SortBase<ITransaction> Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Compares two Transactions for symbol ordering.
        /// </summary>
        public override int Compare(ITransaction lhs, ITransaction rhs)
        {
            // Ordinal, so case-sensitive with uppercase before lowercase. It reads the parent
            // order's symbol.
            return string.CompareOrdinal(lhs.Order.Symbol, rhs.Order.Symbol);
        }
    }
}
