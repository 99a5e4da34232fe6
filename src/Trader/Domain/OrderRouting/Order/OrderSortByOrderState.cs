/*
 * Sorts orders by state, comparing the state names produced by EnumHelper ordinally, so states
 * order by name text and not by numeric value. GetBySortOrder returns a new instance with the
 * chosen direction.
 */
using System;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    [Serializable]
    public sealed class OrderSortByOrderState : OrderSortBase, ISortChangeable<IOrder>
    {
        public OrderSortByOrderState()
            : this(true)
        {
        }

        public OrderSortByOrderState(bool isAscending)
            : base(isAscending)
        {
        }

        public override OrderSortCriterion SortCriterion
        {
            get { return OrderSortCriterion.OrderState; }
        }

        protected override int CompareImpl(IOrder order1, IOrder order2)
        {
            // Because the order comes from names, renaming a state member moves it in the sort
            // even when its numeric value stays the same.
            return string.CompareOrdinal(EnumHelper<OrderState>.ToString(order1.State), EnumHelper<OrderState>.ToString(order2.State));
        }

        public ISortChangeable<IOrder> GetBySortOrder(bool isAscending)
        {
            return new OrderSortByOrderState(isAscending);
        }
    }
}
