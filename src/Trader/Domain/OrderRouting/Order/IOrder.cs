/*
 * Read-only view of a routed order: identity, account, symbol, side, size, prices, fills, duration
 * and timing, plus flags that say which actions are allowed. Prices use ScaledPrice rather than
 * decimal, and pending modify and cancel requests are exposed beside the current values. The order
 * can be attached to an order chain, and its UpdateState methods change local state for
 * modify-chain, cancel, activate and modify actions.
 */
using System;

using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Order.Chain;
using QUAREVIA.Trader.Domain.OrderRouting.Transaction;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    /// <summary>
    /// The identity is an OrderKey, and Changed passes the order itself to subscribers.
    /// </summary>
    public interface IOrder :
        INotificationProvider<IOrder>,
        IIdentityProvider<OrderKey>
    {
        String NameFromClient { get; }
        Int32 SourceSystemId { get; }
        String Symbol { get; }
        Int32 AccountId { get; }
        DateTime PlacedOrderTimeFromClient { get; }
        OrderState State { get; }
        OrderType Type { get; }
        OrderSide Side { get; }
        Int32 Size { get; }        
        Guid GuidFromClient { get; }
        /// <summary>
        /// Settable, so the chain an order belongs to can be reassigned after the order is created.
        /// </summary>
        IOrderChain OrderChain { get; set; }
        Int32 CurrentFillSize { get; }
        Int32 CurrentFillCount { get; }
        Boolean HasException { get; }
        GatewayId OriginalIdFromGateway { get; }
        Boolean CanOrderChainBeChanged { get; }
        Boolean IsLegOfSyntheticOrder { get; }

        Boolean CanBeCancelled { get; }
        ScaledPrice AverageFillPrice { get; }
        Boolean Synthetic { get; }
        OrderModifier Modifier { get; }
        Boolean Sent { get; }
        DateTime TimeForActivateAtOrder { get; }

        DateTime LastBusinessDay { get; }

        DateTime LastTransactionTimeFromGateway { get; }

        OrderDuration Duration { get; }
        String IdFromExchange { get; }

        ScaledPrice LimitPrice { get; }

        ScaledPrice StopPrice { get; }

        ScaledPrice PrimaryPrice { get; }
        String SourceUserId { get; }
        DateTime GoodTillDate { get; }
        Boolean CanBeModified { get; }
        Boolean CanBeActivated { get; }

        String Comment { get; }
        ScaledPrice TrailOffset { get; }

        TrailingPeg TrailingPeg { get; }

        Int32 TriggerQty { get; }

        Int32 VisibleSize { get; }

        DateTime FirstTransactionTimeFromGateway { get; }

        DateTime FirstBusinessDay { get; }

        /// <summary>
        /// These two flags report whether a modify or cancel request is outstanding; the
        /// ModifyRequestNew members below carry the values that modify request asked for.
        /// </summary>
        bool ModifyRequestSent { get; }

        bool CancelRequestSent { get; }
        Int32 ModifyRequestNewSize { get; }
        ScaledPrice ModifyRequestNewStopPrice { get; }
        ScaledPrice ModifyRequestNewLimitPrice { get; }
        ScaledPrice ModifyRequestNewTrailOffset { get; }

        /// <summary>
        /// Appears beside OriginalIdFromGateway, so a replaced order keeps its first gateway id as
        /// well as its newer one.
        /// </summary>
        GatewayId NewIdFromGateway { get; }

        GatewayOrderStatusMessage LatestOrderStatusFromGateway { get; }
        SpeculationType? SpeculationType { get; }

        void UpdateStateModifyChain();

        void UpdateStateCancel();

        void UpdateStateActivate();

        /// <summary>
        /// Size, stop price, limit price, trail offset and comment are all passed together, so a
        /// caller changing one field still supplies the rest.
        /// </summary>
        void UpdateStateModify(Int32 size, ScaledPrice stopPrice,
            ScaledPrice limitPrice, ScaledPrice trailOffset, String orderComment);
    }
}
