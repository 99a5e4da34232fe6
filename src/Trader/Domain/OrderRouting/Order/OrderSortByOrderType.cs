/*
 * Sorts orders by the numeric value of their type; GetBySortOrder returns a new instance with the
 * requested direction.
 */
using System;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    [Serializable]
    public sealed class OrderSortByOrderType : OrderSortBase, ISortChangeable<IOrder>
    {
        public OrderSortByOrderType()
            : this(true)
        {
        }

        public OrderSortByOrderType(bool isAscending)
            : base(isAscending)
        {
        }

        public override OrderSortCriterion SortCriterion
        {
            get { return OrderSortCriterion.OrderType; }
        }

        protected override int CompareImpl(IOrder order1, IOrder order2)
        {
            // Only the sign of the result matters. For example, type values 1 and 4 give -3, which
            // places the first order earlier before the direction is applied.
            return (int)order1.Type - (int)order2.Type;
        }

        public ISortChangeable<IOrder> GetBySortOrder(bool isAscending)
        {
            return new OrderSortByOrderType(isAscending);
        }
    }
}
