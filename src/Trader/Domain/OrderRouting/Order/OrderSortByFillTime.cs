/*
 * Sorts orders by comparing the results of GetFillTime with CompareTo, and the base Compare then
 * applies the configured direction through ApplyOrdering. GetBySortOrder returns a new instance
 * with the requested direction, so callers switch direction without changing this instance.
 */
using System;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    [Serializable]
    public sealed class OrderSortByFillTime : OrderSortBase, ISortChangeable<IOrder>
    {
        public OrderSortByFillTime()
            : this(true)
        { }

        public OrderSortByFillTime(bool isAscending)
            : base(isAscending)
        { }

        public override OrderSortCriterion SortCriterion
        {
            get { return OrderSortCriterion.FillTime; }
        }

        protected override int CompareImpl(IOrder order1, IOrder order2)
        {
            return order1.GetFillTime().CompareTo(order2.GetFillTime());
        }

        public ISortChangeable<IOrder> GetBySortOrder(bool isAscending)
        {
            return new OrderSortByFillTime(isAscending);
        }
    }
}
