/*
 * Sorts orders by the trader name supplied by the client, compared ordinally. GetBySortOrder
 * returns a new instance with the requested direction.
 */
using System;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    [Serializable]
    public sealed class OrderSortByTraderName : OrderSortBase, ISortChangeable<IOrder>
    {
        public OrderSortByTraderName()
            : this(true)
        {
        }

        public OrderSortByTraderName(bool isAscending)
            : base(isAscending)
        {
        }

        public override OrderSortCriterion SortCriterion
        {
            get { return OrderSortCriterion.Trader; }
        }

        protected override int CompareImpl(IOrder order1, IOrder order2)
        {
            // string.CompareOrdinal ranks a null name before any non-null name and compares
            // case-sensitively by character code.
            return string.CompareOrdinal(order1.NameFromClient, order2.NameFromClient);
        }

        public ISortChangeable<IOrder> GetBySortOrder(bool isAscending)
        {
            return new OrderSortByTraderName(isAscending);
        }
    }
}
