using System;
using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Order.Bracket;
using QUAREVIA.Trader.Domain.OrderRouting.Transaction;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    /// <summary>
    /// OrderImpl resolves this component through ComponentHome to read its transactions.
    /// </summary>
    [ComponentName("OrderManager")]
    public interface IOrderManager
    {
        event Action<ITransaction> TransactionReceived;
        IBracketOrdersController IBrackets { get; }

        void SendOrderAction(GatewayOrderActionMessage orderActionMessage);
        IOrder GetOrderBiz(OrderKey orderKey);
        IActiveCollection<IOrder> GetOrderBizCollection(IFilter<IOrder> filters);
        IActiveCollection<IOrder> GetOrderBizCollection(IFilter<IOrder> filters, ISort<IOrder> sorts);
        ITransactionCollection GetTransactionBizCollection(IFilter<ITransaction> filters);
        ITransactionCollection GetTransactionBizCollection(IFilter<ITransaction> filters, ISort<ITransaction> sorts);
        event Action CancelOrdersReportChanged;
        /// <summary>
        /// A null symbol gives filtered counts equal to the account counts; the global counts cover
        /// every account.
        /// </summary>
        CancelOrdersReport GetCancelOrdersReport(int accountId, string fullSymbolName);

        /// <summary>
        /// Requests the trading system to place a group of orders in a manner prescribed by compound type.
        /// You cannot have more than 40 Compound ID. Please wait to see the response for a specific Compound ID before adding a new one.
        /// The definition of Compound Type is "Order Link" if there is only one order.
        /// If there is no order, exception breaks validation and "false" is returned.
        /// </summary>
        /// <param name="orders">orders to include in the compound</param>
        /// <param name="orderActionOptions">
        /// <param name="NotificationPreferences">describes notification that should be raised by gateway on different actions. 
        /// Please note that gateway has the limitation of notifications which are send out to the user: on one event only one notification is send out.
        /// 
        //  Rules to avoid conflicting notification preferences and non-deliverable notifications:
        /// 1) If you set notification preferences for a single order, then do not set notification preferences for a compound parent that includes this order.
        /// 2) If you set notification preferences for a compound parent, then do not set notification preferences for the child order 
        /// when the child order is distributed across multiple compound parents.
        /// </param>
        /// <returns>
        /// Returns true if request was sent.
        /// </returns>
        bool PlaceCompoundOrder(CompoundOrderType compoundType, IOrder[] orders, OrderActionOptions orderActionOptions = null);
        /// <summary>
        /// Takes place order messages and an existing order id instead of order objects; the
        /// compound rules above apply here as well.
        /// </summary>
        bool PlaceCompoundOrder(CompoundOrderType compoundType, Guid existingOrderId, PlaceOrderMessage[] placeOrders, OrderActionOptions orderActionOptions = null);
        void CancelOrdersThatCanExpire(List<Int32> accountIds, OrderActionOptions orderActionOptions = null);
        /// <summary>
        /// Converts limit order to market.
        /// </summary>
        void ConvertToMarket(IOrder order, OrderActionOptions orderActionOptions = null);
        event Action<ITransaction> OrderAlertReceived;
        event Action<OrderRejectInfo> OrderRejected;

        /// <summary>
        /// Takes an order key, where ConvertToMarket takes the order itself.
        /// </summary>
        bool WaitConvertToMarket(OrderKey orderKey);
    }
}
