/*
 * Issues current-day order queries from order filters, raises OrderQueryResponseArrived with
 * arrays of gateway order statuses, and clears its cache entirely or for one account.
 */
using System;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Domain.OrderRouting.Queries
{
    [ComponentName("QueryManager")]
    public interface IQueryManager
    {
        event Action<GatewayOrderStatus[]> OrderQueryResponseArrived;
        CurrentDayOrderQuery IssueOrderQuery(IFilter<IOrder> filters);
        void ClearCache();
        void ClearCacheForAccount(Int32 accountId);
    }
}
