/*
 * Live order collection that loads its data through a current-day order query built from its own
 * filters. It uses its account filters to decide whether an account's orders belong to it.
 */
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Queries;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    internal sealed class OrderCollection : ActiveCollectionBase<IOrder, OrderKey>
    {
        internal OrderCollection(IFilter<IOrder> filter, ISort<IOrder> sort, IEnumerable<IOrder> inputData) : base(filter, sort, inputData)
        {
        }

        public override void RetrieveDataFromGateway()
        {
            CurrentDayOrderQuery query = ComponentHome<IQueryManager>.GetComponent().IssueOrderQuery(Filters);

            // An incomplete query is handed to SetQuery. A query that is already complete is not
            // kept, and the collection is marked complete at once.
            if (!query.DataComplete)
            {
                SetQuery(query);
            }
            else
            {
                DataComplete = true;
            }
        }

        protected override bool IsAccountFilterMatches(int accountId)
        {
            // True when any all-accounts filter is present, or when an account-ID filter names
            // this account. For example, with only AccountIdOrderFilter(5), account 5 matches and
            // account 7 does not.
            var filtersList = Filters.GetAllFilters().ToList();

            return filtersList.OfType<OrdersForAllAccountsFilter>().Any() ||
                   filtersList.OfType<AccountIdOrderFilter>().Any(filter => filter.AccountId == accountId);
        }
    }
}
