/*
 * Sorts orders by source system ID, and like OrderSortBySymbol it offers no GetBySortOrder.
 */
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    public sealed class OrderSortBySourceSystemID : OrderSortBase
    {
        public OrderSortBySourceSystemID()
            : this(true)
        {
        }

        public OrderSortBySourceSystemID(bool isAscending)
            : base(isAscending)
        {
        }

        public override OrderSortCriterion SortCriterion
        {
            get { return OrderSortCriterion.CQGID; }
        }

        protected override int CompareImpl(IOrder order1, IOrder order2)
        {
            // For example, IDs 12 and 5 give 7, so the order with ID 5 sorts earlier before the
            // direction is applied.
            return (order1.SourceSystemId - order2.SourceSystemId);
        }
    }
}
