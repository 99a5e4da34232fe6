/*
 * Filter that keeps only orders whose state exactly equals the state given at construction.
 */
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{   
    public sealed class OrderStateFilter : OrderFilterBase<OrderState>
    {
        public OrderStateFilter(OrderState orderState)
            : base(orderState)
        {}

        public override bool Matches(IOrder orderBiz)
        {
            return orderBiz.State == FilterValue;
        }
    }
}
