/*
 * Holds a filtered, sorted set of accounts, and before each resort it refreshes every account's
 * delayed-sort fields so the base sort compares freshly refreshed values.
 */
using System.Collections.Generic;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
    internal sealed class AccountCollection : DelayedSortActiveCollectionBase<IAccount, string>
    {
        internal AccountCollection(IFilter<IAccount> filter, ISort<IAccount> sort, IEnumerable<IAccount> inputData)
            : base(filter, sort, inputData)
        {
        }

        public override void Resort()
        {
            IEnumerable<IAccount> accounts = GetData();

            // The cast to IAccountInternal requires every account to implement it; any other
            // account throws InvalidCastException.
            foreach (IAccount account in accounts)
                ((IAccountInternal)account).RefreshFieldsForDelayedSorting();

            base.Resort();
        }

        /// <summary>
        /// Left empty, so accounts come only from the constructor's input data.
        /// </summary>
        public override void RetrieveDataFromGateway()
        {
        }
    }
}
