/*
 * Sorts orders by raw symbol text compared ordinally, so case and character codes decide the
 * order. Only the SortOrder constructor sets a direction.
 */
using System;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    [Serializable]
    public sealed class OrderSortBySymbol : OrderSortBase
    {
        public OrderSortBySymbol() 
            :base(true)
        {}

        public OrderSortBySymbol(SortOrder sortOrder)
            : base (sortOrder == SortOrder.Ascend ? true : false)
        {}

        public override OrderSortCriterion SortCriterion
        {
            get { return OrderSortCriterion.Symbol; }
        }

        protected override int CompareImpl(IOrder order1, IOrder order2)
        {
            return string.CompareOrdinal(order1.Symbol, order2.Symbol);
        }
    }
}
