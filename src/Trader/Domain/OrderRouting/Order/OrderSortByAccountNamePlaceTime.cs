/*
 * Sorts orders by their account, fetched through the account manager, and then by client placement
 * time. GetBySortOrder builds a new instance with the requested direction.
 */
using System;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    [Serializable]
    public sealed class OrderSortByAccountNamePlaceTime : OrderSortBase, ISortChangeable<IOrder>
    {
        public OrderSortByAccountNamePlaceTime()
            : this(true)
        {}

        public OrderSortByAccountNamePlaceTime(bool isAscending)
            : base(isAscending)
        { }

        public override OrderSortCriterion SortCriterion
        {
            get { return OrderSortCriterion.AccountName; }
        }

        public override int Compare(IOrder order1, IOrder order2)
        {
            // A null order1 returns -1 before order2 is checked, and this includes the case where
            // both are null.
            if (order1 == null)
            {
                return -1;
            }
            if (order2 == null)
            {
                return 1;
            }

            // Both accounts are fetched from the account manager on every comparison, and the
            // primary result comes from IAccount.CompareTo.
            IAccount account1 = ComponentHome<IAccountManager>.GetComponent().GetAccount(order1.AccountId);
            IAccount account2 = ComponentHome<IAccountManager>.GetComponent().GetAccount(order2.AccountId);

            int result = ApplyOrdering(account1.CompareTo(account2));
            
            // When the accounts are equal, the placement times are compared with the arguments
            // swapped and without ApplyOrdering. The later-placed order therefore comes first
            // whichever direction is set.
            if (result == 0)
                return DateTime.Compare(order2.PlacedOrderTimeFromClient, order1.PlacedOrderTimeFromClient);
            return result;
        }

        public ISortChangeable<IOrder> GetBySortOrder(bool isAscending)
        {
            return new OrderSortByAccountNamePlaceTime(isAscending);
        }
    }
}
