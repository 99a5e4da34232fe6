/*
 * Sorts orders by account ID and then, within an account, by the time the client placed them. It
 * overrides Compare directly rather than CompareImpl.
 */
using System;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    [Serializable]
    public sealed class OrderSortByAccountIDPlaceTime : OrderSortBase
    {
        public OrderSortByAccountIDPlaceTime() 
            : base(true)
        {}

        public OrderSortByAccountIDPlaceTime(SortOrder sortOrder)
            : base(sortOrder == SortOrder.Ascend ? true : false)
        { }

        public override OrderSortCriterion SortCriterion
        {
            get { return OrderSortCriterion.AccountID; }
        }

        public override int Compare(IOrder order1, IOrder order2)
        {
            int result = ApplyOrdering(order1.AccountId.CompareTo(order2.AccountId));
            
            // The tie-break compares order2 against order1 and bypasses ApplyOrdering, so within
            // one account the later-placed order comes first in both directions.
            if (result == 0)
                return DateTime.Compare(order2.PlacedOrderTimeFromClient, order1.PlacedOrderTimeFromClient);
            return result;
        }
    }
}
