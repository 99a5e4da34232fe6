/*
 * Filter that keeps orders whose CanBeCancelled flag is set. Equals checks only the runtime type,
 * so any two instances compare equal.
 */
namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    public sealed class OrdersCanBeCanceledFilter : OrderFilterBase<bool>
    {
        public OrdersCanBeCanceledFilter() : base(true)
        {
        }

        public override bool Equals(object obj)
        {
            return (obj != null && obj.GetType() == GetType());
        }

        public override bool Matches(IOrder orderBiz)
        {
            return orderBiz.CanBeCancelled;
        }
    }
}
