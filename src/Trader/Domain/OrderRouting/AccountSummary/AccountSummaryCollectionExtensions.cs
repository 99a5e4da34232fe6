/*
 * Totals a collection of account summaries into one AccountSummaryData in the base currency of the
 * first item's account. Both public overloads share the private routine; only the overload with a
 * margin provider fills purchasing power and total margin, and the other leaves them at zero.
 */
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Margins;

namespace QUAREVIA.Trader.Domain.OrderRouting.AccountSummary
{
    public static class AccountSummaryCollectionExtensions
    {
        public static AccountSummaryData GetTotals(this IActiveCollection<IAccountSummary> collection, IMarginProvider marginProvider)
        {
            return getTotals(collection, marginProvider);
        }

        public static AccountSummaryData GetTotals(this IActiveCollection<IAccountSummary> collection)
        {
            return getTotals(collection, null);
        }

        private static AccountSummaryData getTotals(IActiveCollection<IAccountSummary> collection, IMarginProvider marginProvider)
        {
            if (collection.Count == 0)
            {
                // An empty collection gives the symbol "N/A" with every figure null, the rate
                // included.
                return new AccountSummaryData("N/A", null);
            }

            // Only the first item's account supplies the base currency and the margin lookup.
            IAccount account = collection[0].Account;
            // Sums start at 0 so that AddAndAssign has a value to add to; the rate is cleared
            // because AddAndAssign reads only the added item's rate.
            AccountSummaryData result = new AccountSummaryData(account.BaseCurrencySymbol, 0m) { CurrencyRate = null };

            if (marginProvider != null)
            {
                IMarginInfo marginInfo = marginProvider.GetMarginInfoByAccountId(account.AccountId);
                result.PurchasingPower = marginInfo.PurchasingPower;
                result.TotalMarginValue = marginInfo.TotalMarginValue;
            }

            // Each item is converted by its own rate: Balance 100 at rate 1 plus 50 at rate 2
            // gives 200. One item without a rate makes the sums null, and they stay null for the
            // rest of the loop.
            foreach (IAccountSummary summary in collection)
            {
                result.AddAndAssign(summary.Data);
            }

            return result;
        }
    }
}
