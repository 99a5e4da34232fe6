/*
 * Filters orders to one account in two places: Matches checks an order already loaded, and Apply
 * copies the same account ID into a current-day order query message. The AccountId property
 * exposes that ID.
 */
using System;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.Queries;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    public sealed class AccountIdOrderFilter : OrderFilterBase<int>, IQueryFilter<CurrentDayOrderQueryMessage>
    {
        public AccountIdOrderFilter(int accountId)
            : base(accountId)
        {
           // Zero is accepted; only negative IDs are rejected.
           if (accountId < 0)
                throw new ArgumentException("invalid account ID", "accountId");
        }        

        public override bool Matches(IOrder orderBiz)
        {
            return orderBiz.AccountId == FilterValue;
        }        

        public void Apply(CurrentDayOrderQueryMessage query)
        {
            query.SetAccountIdFilter(FilterValue);
        }

        /// <summary>
        /// OrderCollection reads this when it decides whether an account is covered by its filters.
        /// </summary>
        public int AccountId
        {
            get { return FilterValue; }
        }
    }
}
