/*
 * Sorts orders by the time the client placed them, earliest first before the base class applies
 * the direction. GetBySortOrder returns a new instance with the requested direction.
 */
using System;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    [Serializable]
    public sealed class OrderSortByPlaceTime : OrderSortBase, ISortChangeable<IOrder>
    {
        public OrderSortByPlaceTime() 
            : this(true)
        {}

        public OrderSortByPlaceTime(bool isAscending)
            : base(isAscending)
        { }

        public override OrderSortCriterion SortCriterion
        {
            get { return OrderSortCriterion.PlaceTime; }
        }

        protected override int CompareImpl(IOrder order1, IOrder order2)
        {
            // Here placement time is the primary key, so unlike the tie-breaks in the account
            // sorts, this result does pass through ApplyOrdering.
            return DateTime.Compare(order1.PlacedOrderTimeFromClient, order2.PlacedOrderTimeFromClient);
        }

        public ISortChangeable<IOrder> GetBySortOrder(bool isAscending)
        {
            return new OrderSortByPlaceTime(isAscending);
        }
    }
}
