/*
 * Sorts orders by side, comparing the side names produced by EnumHelper as ordinal strings. Sides
 * therefore order alphabetically by name rather than by numeric value. GetBySortOrder returns a
 * new instance for the other direction.
 */
using System;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    [Serializable]
    public sealed class OrderSortByOrderSide : OrderSortBase, ISortChangeable<IOrder>
    {
        public OrderSortByOrderSide()
            : this(true)
        {
        }

        public OrderSortByOrderSide(bool isAscending)
            : base(isAscending)
        {
        }

        public override OrderSortCriterion SortCriterion
        {
            get { return OrderSortCriterion.OrderSide; }
        }

        protected override int CompareImpl(IOrder order1, IOrder order2)
        {
            // Names, not values, are compared, so renaming a side member can change where it
            // sorts.
            return string.CompareOrdinal(EnumHelper<OrderSide>.ToString(order1.Side), EnumHelper<OrderSide>.ToString(order2.Side));
        }

        public ISortChangeable<IOrder> GetBySortOrder(bool isAscending)
        {
            return new OrderSortByOrderSide(isAscending);
        }
    }
}
