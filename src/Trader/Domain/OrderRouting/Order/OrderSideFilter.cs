/*
 * Filter that keeps orders whose side equals the side given at construction; the OrderSide
 * property exposes that side.
 */
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    public sealed class OrderSideFilter : OrderFilterBase<OrderSide>
    {
        public OrderSideFilter(OrderSide orderSide)
            : base(orderSide)
        { }

        public OrderSide OrderSide
        {
            get { return FilterValue; }
        }

        public override bool Matches(IOrder orderBiz)
        {
            return orderBiz.Side == FilterValue;
        }
    }
}
