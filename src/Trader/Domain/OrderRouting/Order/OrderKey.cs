/*
 * Identifies an order by its Guid together with its account id. Equality needs both fields to
 * match, and ordering sorts by Guid first, using the account id only to break ties; Empty is the
 * default-constructed key.
 */
using System;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Framework.Domain.Data;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    public struct OrderKey : IEquatable<OrderKey>, IComparable<OrderKey>
    {
        public static OrderKey Empty
        {
            get { return new OrderKey();}
        }

        public readonly Guid OrderGuid;
        public readonly int AccountId;

        public OrderKey(Guid orderGuid, int accountId)
        {
            AccountId = accountId;
            OrderGuid = orderGuid;
        }

        public bool Equals(OrderKey other)
        {
            return other.OrderGuid == OrderGuid && other.AccountId == AccountId;
        }

        public int CompareTo(OrderKey other)
        {
            var compareResult = OrderGuid.CompareTo(other.OrderGuid);
            // Example: equal Guids with accounts 5 and 7 give a negative result, so the account-5
            // key sorts first.
            return compareResult != 0 ? compareResult : AccountId.CompareTo(other.AccountId);
        }

        public override string ToString()
        {
            return new ToStringUtility(GetType())
                .Append("OrderGuid", OrderGuid)
                .Append("AccountId", AccountId)
                .ToString();
        }
    }
}
