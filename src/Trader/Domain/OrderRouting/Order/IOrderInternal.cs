/*
 * Internal order contract for starting and rejecting actions by guid, applying gateway order
 * statuses (flagged when they come from a query response) and trailing prices, and listing the
 * order's transactions.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Transaction;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    internal interface IOrderInternal : IOrder
    {
        void StartAction(Guid actionGuid);

        void ApplyOrder(GatewayTrailingPrice gatewayTrailingPrice);

        Boolean ApplyOrder(GatewayOrderStatus orderStatus, Boolean isOrderUpdateFromQueryResponse);

        Boolean RejectAction(Guid orderActionGuid);

        IEnumerable<ITransaction> Transactions { get; }
    }
}
