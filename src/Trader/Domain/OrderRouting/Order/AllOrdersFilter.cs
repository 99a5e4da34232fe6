/*
 * Filter that accepts every order.
 */
namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    public sealed class AllOrdersFilter : OrderFilterBase<bool>
    {
        public AllOrdersFilter() : base(true)
        {
        }

        /// <summary>
        /// Only the runtime type is checked, so any two AllOrdersFilter instances compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj != null && obj.GetType() == GetType());
        }

        public override bool Matches(IOrder bizBase)
        {
            return true;
        }
    }
}
