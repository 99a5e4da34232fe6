/*
 * Builds order action messages that cancel or activate, in one request, all orders matching a set
 * of filters. Each constructor prepares the XML element once, stamping it with the given time, the
 * message's ActionGuid and the filters converted by GroupOrderActions.ToXml. CreateDoc assigns
 * that element to OrderActionItem before delegating to the base class.
 */
using System;
using System.Globalization;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.UEName;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
    /// <summary>
    /// Order action message to cancel all the orders that match the filters.
    /// </summary>
    public sealed class CancelAllOrdersMessage : GatewayOrderActionMessage
    {
        /// <summary>
        /// Built once in the constructor; every CreateDoc call reuses the same element.
        /// </summary>
        private readonly GatewayCancelAllOrders _cancelAllXML;

        public readonly AllOrdersFilter[] Filters;

        public CancelAllOrdersMessage(AllOrdersFilter[] filters, DateTime cancelTime, OrderMetrics metrics)
        {
            Filters = filters;
            _cancelAllXML = new GatewayCancelAllOrders
            {
                TimeStamp = cancelTime.ToGatewayString(),
                CancelGuid = ActionGuid.ToString(),
                Filters = GroupOrderActions.ToXml(filters)
            };
            // The user name is looked up only for non-empty metrics; otherwise UserName stays
            // unset.
            if (!metrics.IsEmpty)
            {
                _cancelAllXML.UserName = ComponentHome<IUENameProvider>.GetComponent().GetCancelationAllOrderName(metrics);
            }
        }

        protected override GatewayXmlRoot CreateDoc()
        {
            // Assigned on every call, right before base.CreateDoc, so repeated calls set the same
            // element again.
            OrderActionItem = _cancelAllXML;
            return base.CreateDoc();
        }
    }

    /// <summary>
    /// Order action message to activate all the orders that match the filters.
    /// </summary>
    public sealed class ActivateAllMessage : GatewayOrderActionMessage
    {
        private readonly GatewayActivateAllOrders _activateAllXML;

        public readonly AllOrdersFilter[] Filters;

        public ActivateAllMessage(AllOrdersFilter[] filters, DateTime activationTime)
        {
            Filters = filters;
            _activateAllXML = new GatewayActivateAllOrders
            {
                TimeStamp = activationTime.ToGatewayString(),
                ActivationGuid = ActionGuid.ToString(),
                Filters = GroupOrderActions.ToXml(filters)
            };
        }

        protected override GatewayXmlRoot CreateDoc()
        {
            OrderActionItem = _activateAllXML;
            return base.CreateDoc();
        }
    }

    internal static class GroupOrderActions
    {
        /// <summary>
        /// Produces one XML filter per input filter, in order. The account id becomes
        /// invariant-culture text, the flags become gateway booleans, and Side and Which become
        /// their ToString text. A null array makes Select throw ArgumentNullException.
        /// </summary>
        public static GatewayOrdersFilter[] ToXml(AllOrdersFilter[] filters)
        {
            return filters.Select(filter => new GatewayOrdersFilter
            {
                AccountId = new GatewayAccountId { Value = filter.AccountID.ToString(CultureInfo.InvariantCulture) },
                Parked = filter.Parked.ToGatewayBoolean(),
                Side = filter.Side.ToString(),
                Symbol = filter.Symbol,
                Which = filter.Which.ToString(),
                CurrentDayOnly = filter.CurrentDayOnly.ToGatewayBoolean()
            }).ToArray();
        }
    }
}
