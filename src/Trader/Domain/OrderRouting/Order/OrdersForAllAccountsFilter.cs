/*
 * Filter that matches every order locally and, through Apply, sets the current-day order query to
 * cover all accounts.
 */
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.Queries;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    public sealed class OrdersForAllAccountsFilter : OrderFilterBase<bool>, IQueryFilter<CurrentDayOrderQueryMessage>
    {
        public OrdersForAllAccountsFilter() : base(true)
        {
        }

        public override bool Equals(object obj)
        {
            // Reference equality makes two separate instances unequal, unlike AllOrdersFilter,
            // which compares by type.
            return ReferenceEquals(this, obj);
        }

        public override bool Matches(IOrder orderBiz)
        {
            return true;
        }

        public void Apply(CurrentDayOrderQueryMessage query)
        {
            query.SetAllAccountsFilter();
        }
    }
}
