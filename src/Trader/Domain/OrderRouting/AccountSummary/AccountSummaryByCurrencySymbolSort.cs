/*
 * Single shared sort that orders account summaries by currency symbol with an ordinal comparison,
 * so letter case and culture do not change the order.
 */
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.AccountSummary
{
    public sealed class AccountSummaryByCurrencySymbolSort	: SortBase<IAccountSummary>
	{
		public static ISort<IAccountSummary> Instance => _instance;

        /// <summary>
        /// The constructor is private, so every caller shares the one Instance.
        /// </summary>
        private AccountSummaryByCurrencySymbolSort()
			:base(true)
		{}

		public override int Compare(IAccountSummary lhs, IAccountSummary rhs)
		{
			return string.CompareOrdinal(lhs.CurrencySymbol, rhs.CurrencySymbol);
		}

		private static readonly ISort<IAccountSummary> _instance = new AccountSummaryByCurrencySymbolSort();
	}
}
