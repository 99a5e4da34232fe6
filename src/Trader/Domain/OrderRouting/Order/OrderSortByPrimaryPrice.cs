/*
 * Sorts orders by the decimal value of their primary price and places orders without a price
 * before priced ones. GetBySortOrder returns a new instance with the chosen direction.
 */
using System;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    [Serializable]
    public sealed class OrderSortByPrimaryPrice : OrderSortBase, ISortChangeable<IOrder>
    {
        public OrderSortByPrimaryPrice()
            : this(true)
        {}

        public OrderSortByPrimaryPrice(bool isAscending)
            :base(isAscending)
        { }

        public override OrderSortCriterion SortCriterion
        {
            get { return OrderSortCriterion.PrimaryPrice; }
        }

        protected override int CompareImpl(IOrder order1, IOrder order2)
        {
            ScaledPrice order1Price = order1.GetPrimaryPrice();
            ScaledPrice order2Price = order2.GetPrimaryPrice();

            // Two missing prices compare equal. A missing price sorts before any present price:
            // for example, null against 1.25 gives -1, before the direction is applied.
            if (order1Price == null)
                return order2Price == null ? 0 : -1;
            if (order2Price == null)
                return 1;
            // Each price is read once, so the null checks and this comparison see the same values.
            return order1Price.DecimalPrice.CompareTo(order2Price.DecimalPrice);
        }

        public ISortChangeable<IOrder> GetBySortOrder(bool isAscending)
        {
            return new OrderSortByPrimaryPrice(isAscending);
        }
    }
}
