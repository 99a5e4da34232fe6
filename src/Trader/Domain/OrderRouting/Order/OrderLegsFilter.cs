/*
 * Filter that keeps every order except legs of synthetic orders. Its stored value is always true,
 * and Matches ignores it.
 */
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    public sealed class OrderLegsFilter : OrderFilterBase<bool>
    {
        public OrderLegsFilter() : base(true)
        {
        }

        public override bool Matches(IOrder orderBiz)
        {
            return !orderBiz.IsLegOfSyntheticOrder;
        }
    }
}
