/*
 * Sorts orders by size, smaller first before the base class applies the direction. GetBySortOrder
 * returns a new instance with the chosen direction.
 */
using System;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    [Serializable]
    public sealed class OrderSortByQuantity : OrderSortBase, ISortChangeable<IOrder>
    {
        public OrderSortByQuantity()
            :this(true)
        {}

        public OrderSortByQuantity(bool isAscending)
            : base(isAscending)
        { }

        public override OrderSortCriterion SortCriterion
        {
            get { return OrderSortCriterion.Quantity; }
        }

        protected override int CompareImpl(IOrder order1, IOrder order2)
        {
            // The sign of the difference decides the order. For example, sizes 3 and 10 give -7,
            // so the size-3 order sorts earlier before the direction is applied.
            return order1.Size - order2.Size;
            
        }

        public ISortChangeable<IOrder> GetBySortOrder(bool isAscending)
        {
            return new OrderSortByQuantity(isAscending);
        }
    }
}
