/*
 * Sorts orders by the display name of their symbol, compared ordinally, and the base class applies
 * the direction. GetBySortOrder returns a new instance for the requested direction.
 */
using System;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    [Serializable]
    public sealed class OrderSortByDisplayName : OrderSortBase, ISortChangeable<IOrder>
    {
        public OrderSortByDisplayName()
            : this(true)
        {
        }

        public OrderSortByDisplayName(bool isAscending)
            : base(isAscending)
        {
        }

        public override OrderSortCriterion SortCriterion
        {
            get { return OrderSortCriterion.DisplayName; }
        }

        protected override int CompareImpl(IOrder order1, IOrder order2)
        {
            string displayName1 = DisplayUtilities.GetDisplayName(order1.Symbol);
            string displayName2 = DisplayUtilities.GetDisplayName(order2.Symbol);
            
            // Ordinal comparison works on character codes, so it is case-sensitive. For example,
            // an uppercase "Z" sorts before a lowercase "a".
            return string.CompareOrdinal(displayName1, displayName2);
        }

        public ISortChangeable<IOrder> GetBySortOrder(bool isAscending)
        {
            return new OrderSortByDisplayName(isAscending);
        }
    }
}
