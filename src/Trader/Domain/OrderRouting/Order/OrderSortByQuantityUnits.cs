/*
 * Sorts orders by size converted from lots to units, using a per-symbol lots-in-unit value from
 * the units values provider. GetBySortOrder returns a new instance with the chosen direction.
 */
using System;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.Instruments.Units;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    [Serializable]
    public sealed class OrderSortByQuantityUnits : OrderSortBase, ISortChangeable<IOrder>
    {
        public OrderSortByQuantityUnits()
            : this(true)
        {}

        public OrderSortByQuantityUnits(bool isAscending)
            : base(isAscending)
        { }

        public override OrderSortCriterion SortCriterion
        {
            get { return OrderSortCriterion.QuantityUnits; }
        }

        protected override int CompareImpl(IOrder order1, IOrder order2)
        {
            return (getSizeInUnits(order1).CompareTo(getSizeInUnits(order2)));
        }

        public ISortChangeable<IOrder> GetBySortOrder(bool isAscending)
        {
            return new OrderSortByQuantityUnits(isAscending);
        }

        private static Double getSizeInUnits(IOrder order)
        {
            // This lookup runs for each order on every comparison.
            Int32? lotsInUnit = ComponentHome<IUnitsValuesProvider>.GetComponent().GetLotsInUnit(order.Symbol);
            
            // A symbol with no lots-in-unit value counts as zero units, so such orders compare
            // equal to zero-size orders.
            if (!lotsInUnit.HasValue) 
                return 0;

            return UnitsUtilities.LotsToUnits(order.Size, lotsInUnit.Value);            
        }
    }
}
