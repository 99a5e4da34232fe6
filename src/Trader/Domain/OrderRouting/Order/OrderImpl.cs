/*
 * Holds one order as the client sees it and keeps that view current. An order is built either from
 * the client's place order message, before the gateway knows it, or from a gateway order status;
 * each later status overwrites nearly every field through applyStatus. Client requests set flags
 * such as ModifyRequestSent and record their action guid. The gateway then either rejects the
 * action, and RejectAction clears those flags, or sends a status whose state sets them again. Most
 * mutating members end by raising Changed, while the constructors and applyStatus write fields
 * without raising it.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;
using QUAREVIA.Trader.Domain.OrderRouting.Order.Chain;
using QUAREVIA.Trader.Domain.OrderRouting.Transaction;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    /// <summary>
    /// An order: created from the client's place order message, then kept up to date by the gateway's order statuses,
    /// with the client's requests (modify, cancel, activate, chain change) pending until the gateway answers them.
    /// </summary>
    internal sealed class OrderImpl : IOrderInternal
    {
        /// <summary>
        /// Guids of actions started on this order and not yet rejected. RejectAction undoes flags
        /// only for a guid found here, and applyStatus empties the set once the order is neither
        /// working nor parked.
        /// </summary>
        private readonly HashSet<Guid> _pendingActions = new HashSet<Guid>();
        private OrderState _state;
        private IOrderChain _orderChain;
        /// <summary>
        /// Set by UpdateStateModifyChain and cleared by a rejection or by any gateway status; while
        /// it is set, CanOrderChainBeChanged is false.
        /// </summary>
        private bool _chainModifyRequestSent;

        /// <summary>
        /// A placed order counts as sent to the gateway unless the two-argument constructor passes
        /// false.
        /// </summary>
        public OrderImpl(PlaceOrderMessage placeOrder)
            : this(placeOrder, true)
        {
        }

        /// <param name="placeOrder">The message that places the order.</param>
        /// <param name="isRealOrder">Whether the order is sent to the gateway; a client-only order stays on the client.</param>
        public OrderImpl(PlaceOrderMessage placeOrder, bool isRealOrder)
        {
            GuidFromClient = placeOrder.OrderGuid;
            AccountId = placeOrder.AccountId;
            // The key pairs the client guid with the account, so the same guid under two accounts
            // gives two distinct keys.
            UniqueIdentifier = new OrderKey(GuidFromClient, AccountId);
            Symbol = placeOrder.Symbol;
            NameFromClient = placeOrder.OrderName;
            PlacedOrderTimeFromClient = placeOrder.OrderTime;
            Type = placeOrder.Type;
            Side = placeOrder.Side;
            Size = placeOrder.Size;
            Synthetic = placeOrder.Synthetic;
            Modifier = placeOrder.Modifier;
            Duration = placeOrder.Duration;
            GoodTillDate = placeOrder.GoodTillDate;
            LimitPrice = placeOrder.LimitPrice;
            StopPrice = placeOrder.StopPrice;
            TrailOffset = placeOrder.TrailOffset;
            TrailingPeg = placeOrder.TrailingPeg;
            TriggerQty = placeOrder.TriggerQty;
            VisibleSize = placeOrder.VisibleSize;
            Comment = placeOrder.GetOrderComment();
            SpeculationType = placeOrder.SpeculationType;
            // False marks a client-only order: UpdateStateModify then changes its fields directly,
            // and the cancel, modify and chain-change checks stay false.
            Sent = isRealOrder;
            SourceUserId = string.Empty;
            IdFromExchange = string.Empty;
            // There is no gateway state yet; RejectAction turns None or InClientOnly into
            // RejectedByGateway.
            _state = OrderState.None;
        }

        public OrderImpl(GatewayOrderStatus orderStatus)
        {
            GuidFromClient = orderStatus.GuidFromClient;
            AccountId = orderStatus.AccountID;
            UniqueIdentifier = new OrderKey(GuidFromClient, AccountId);
            // A status comes only from the gateway, so the order counts as sent. The other fields
            // come from applyStatus, which raises no Changed event.
            Sent = true;
            IdFromExchange = string.Empty;
            applyStatus(orderStatus);
        }

        public event Action<IOrder> Changed;

        #region IOrder

        public OrderKey UniqueIdentifier { get; private set; }
        public string NameFromClient { get; private set; }
        public int SourceSystemId { get; private set; }
        public string Symbol { get; private set; }
        public int AccountId { get; private set; }
        public DateTime PlacedOrderTimeFromClient { get; private set; }
        public OrderType Type { get; private set; }
        public OrderSide Side { get; private set; }
        public int Size { get; private set; }
        public Guid GuidFromClient { get; private set; }
        public int CurrentFillSize { get; private set; }
        public int CurrentFillCount { get; private set; }
        public GatewayId OriginalIdFromGateway { get; private set; }
        public GatewayId NewIdFromGateway { get; private set; }
        public bool IsLegOfSyntheticOrder { get; private set; }
        public ScaledPrice AverageFillPrice { get; private set; }
        public bool Synthetic { get; private set; }
        public OrderModifier Modifier { get; private set; }
        public bool Sent { get; private set; }
        public DateTime TimeForActivateAtOrder { get; private set; }
        public DateTime FirstBusinessDay { get; private set; }
        public DateTime LastBusinessDay { get; private set; }
        public DateTime FirstTransactionTimeFromGateway { get; private set; }
        public DateTime LastTransactionTimeFromGateway { get; private set; }
        public OrderDuration Duration { get; private set; }
        public string IdFromExchange { get; private set; }
        public ScaledPrice LimitPrice { get; private set; }
        public ScaledPrice StopPrice { get; private set; }
        public string SourceUserId { get; private set; }
        public DateTime GoodTillDate { get; private set; }
        public string Comment { get; private set; }
        public ScaledPrice TrailOffset { get; private set; }
        public TrailingPeg TrailingPeg { get; private set; }
        public int TriggerQty { get; private set; }
        public int VisibleSize { get; private set; }
        public bool ModifyRequestSent { get; private set; }
        public bool CancelRequestSent { get; private set; }
        public int ModifyRequestNewSize { get; private set; }
        public ScaledPrice ModifyRequestNewStopPrice { get; private set; }
        public ScaledPrice ModifyRequestNewLimitPrice { get; private set; }
        public ScaledPrice ModifyRequestNewTrailOffset { get; private set; }
        public GatewayOrderStatusMessage LatestOrderStatusFromGateway { get; private set; }
        public SpeculationType? SpeculationType { get; private set; }

        public OrderState State
        {
            get { return _state; }
            internal set
            {
                // Only a real change raises Changed, so activating an order that is already
                // InTransit raises nothing.
                if (_state == value)
                {
                    return;
                }
                _state = value;
                onChanged();
            }
        }

        public IOrderChain OrderChain
        {
            get { return _orderChain; }
            set
            {
                // Unlike State, setting the chain raises Changed even when the same chain is set
                // again.
                _orderChain = value;
                onChanged();
            }
        }

        public ScaledPrice PrimaryPrice
        {
            get { return this.GetPrimaryPrice(); }
        }

        public bool HasException
        {
            get
            {
                return _state == OrderState.RejectedByGateway || _state == OrderState.RejectedByFCM ||
                       _state == OrderState.InTransitTimeout || _state == OrderState.Busted;
            }
        }

        public bool CanBeCancelled
        {
            get
            {
                // Cancel is allowed from more states than modify: besides the at-gateway states,
                // it accepts InModify, InTransitTimeout and LiffeDisconnect. Only one cancel
                // request may be pending at a time.
                return Sent && !CancelRequestSent && (isAtGateway() || _state == OrderState.InModify || _state == OrderState.InTransitTimeout ||
                                                      _state == OrderState.LiffeDisconnect);
            }
        }

        public bool CanBeModified
        {
            // Market orders never take a modification; a pending modify or cancel also blocks a
            // new one.
            get { return Sent && !CancelRequestSent && !ModifyRequestSent && Type != OrderType.Market && isAtGateway(); }
        }

        public bool CanBeActivated
        {
            // No Sent check is made here: only parked and activate-at orders qualify.
            get { return _state == OrderState.ParkedByGateway || _state == OrderState.ActiveAt; }
        }

        public bool CanOrderChainBeChanged
        {
            // A pending chain change or cancel blocks another chain change, but a pending modify
            // does not.
            get { return Sent && !_chainModifyRequestSent && !CancelRequestSent && isAtGateway(); }
        }

        public void UpdateStateModifyChain()
        {
            _chainModifyRequestSent = true;
            onChanged();
        }

        public void UpdateStateCancel()
        {
            CancelRequestSent = true;
            onChanged();
        }

        public void UpdateStateActivate()
        {
            // The state goes through State so that Changed fires; the gateway's next status
            // replaces InTransit with its own state.
            State = OrderState.InTransit;
        }

        public void UpdateStateModify(int size, ScaledPrice stopPrice, ScaledPrice limitPrice, ScaledPrice trailOffset, string orderComment)
        {
            // A client-only order has no gateway to ask, so the new values apply at once and no
            // request flag is set.
            if (!Sent)
            {
                Comment = orderComment;
                ApplyClientSideOrder(limitPrice, stopPrice, size, trailOffset);
                return;
            }
            // A sent order keeps its current values. The requested ones wait in the
            // ModifyRequestNew properties until a status replaces the fields; a rejection clears
            // ModifyRequestSent but leaves those values as they are.
            ModifyRequestSent = true;
            ModifyRequestNewSize = size;
            ModifyRequestNewStopPrice = stopPrice;
            ModifyRequestNewLimitPrice = limitPrice;
            ModifyRequestNewTrailOffset = trailOffset;
            Comment = orderComment;
            onChanged();
        }

        #endregion

        #region IOrderInternal

        /// <summary>
        /// Transactions of the order that the order manager has received.
        /// </summary>
        public IEnumerable<ITransaction> Transactions
        {
            get
            {
                // A fresh filter is built on each read; with &, a transaction must match both the
                // order guid and the account.
                return ComponentHome<IOrderManager>.GetComponent().GetTransactionBizCollection(
                    new OrderGuidTransactionFilter(GuidFromClient) & new AccountIdTransactionFilter(AccountId));
            }
        }

        public void StartAction(Guid actionGuid)
        {
            // The set collapses duplicate guids, so repeating an action guid records it only once.
            _pendingActions.Add(actionGuid);
        }

        /// <summary>
        /// Undoes the pending requests of an action the gateway rejected; an order the gateway never accepted becomes rejected.
        /// </summary>
        /// <returns>Whether the action was one of this order.</returns>
        public bool RejectAction(Guid orderActionGuid)
        {
            // A guid this order never started, or one already rejected or dropped by a status,
            // leaves the order untouched and returns false.
            if (!_pendingActions.Remove(orderActionGuid))
            {
                return false;
            }
            // Every pending request flag is undone, not only the one this action set, because only
            // the guid of an action is recorded.
            ModifyRequestSent = false;
            CancelRequestSent = false;
            _chainModifyRequestSent = false;
            // _state is written directly, so only the single onChanged below fires for the whole
            // rejection.
            if (_state == OrderState.None || _state == OrderState.InClientOnly)
            {
                _state = OrderState.RejectedByGateway;
            }
            onChanged();
            return true;
        }

        public void ApplyOrder(GatewayTrailingPrice gatewayTrailingPrice)
        {
            // A null value leaves that price unchanged, so a trailing update may move just one of
            // the two prices.
            if (gatewayTrailingPrice.TrailingStopPrice != null)
            {
                StopPrice = gatewayTrailingPrice.TrailingStopPrice;
            }
            if (gatewayTrailingPrice.TrailingLimitPrice != null)
            {
                LimitPrice = gatewayTrailingPrice.TrailingLimitPrice;
            }
            onChanged();
        }

        /// <summary>
        /// Takes the state the gateway gives; a query answer older than the last known status is ignored.
        /// </summary>
        /// <returns>Whether the order changed.</returns>
        public bool ApplyOrder(GatewayOrderStatus orderStatus, bool isOrderUpdateFromQueryResponse)
        {
            // Only query answers are checked for staleness; a live status always applies. The null
            // check lets the first status in even when it comes from a query. A query answer
            // stamped 3 s before the last known status is dropped and returns false.
            if (isOrderUpdateFromQueryResponse && LatestOrderStatusFromGateway != null &&
                orderStatus.LastTransactionTime < LastTransactionTimeFromGateway)
            {
                return false;
            }
            // Equal timestamps pass the check above, so a query answer with the same time as the
            // last status is applied again and Changed fires again.
            applyStatus(orderStatus);
            onChanged();
            return true;
        }

        #endregion

        /// <summary>
        /// Changes an order that stays on the client (a leg of a bracket waiting for its parent).
        /// </summary>
        internal void ApplyClientSideOrder(ScaledPrice limitPrice, ScaledPrice stopPrice, int size, ScaledPrice trailOffset)
        {
            // The values are written and Changed is raised without touching Sent or any request
            // flag.
            LimitPrice = limitPrice;
            StopPrice = stopPrice;
            Size = size;
            TrailOffset = trailOffset;
            onChanged();
        }

        private void applyStatus(GatewayOrderStatus orderStatus)
        {
            // Every field the status carries replaces the local one, including size and prices
            // that a pending modify may have targeted.
            LatestOrderStatusFromGateway = orderStatus.OrderStatusMessage;
            OriginalIdFromGateway = orderStatus.OrderId;
            Symbol = orderStatus.Symbol;
            NameFromClient = orderStatus.Name;
            SourceUserId = orderStatus.SourceUserName;
            PlacedOrderTimeFromClient = orderStatus.PlacementTime;
            // The backing field is set so that State raises nothing here; ApplyOrder raises
            // Changed once after the whole status is applied.
            _state = orderStatus.State;
            Type = orderStatus.Type;
            Side = orderStatus.Side;
            Size = orderStatus.Size;
            LimitPrice = orderStatus.LimitPrice;
            StopPrice = orderStatus.StopPrice;
            TrailOffset = orderStatus.TrailOffset;
            TrailingPeg = orderStatus.TrailingPeg;
            TriggerQty = orderStatus.TriggerQty;
            VisibleSize = orderStatus.VisibleSize;
            Duration = orderStatus.Duration;
            GoodTillDate = orderStatus.GoodTillDate;
            Modifier = orderStatus.Modifier;
            Synthetic = orderStatus.Synthetic;
            // This reads the place order nested in the status message, so that message must carry
            // one, or a NullReferenceException follows.
            IsLegOfSyntheticOrder = orderStatus.OrderStatusMessage.PlaceOrder.IsSyntheticOrder;
            Comment = orderStatus.Comment;
            SpeculationType = orderStatus.SpeculationType;
            CurrentFillSize = orderStatus.FillSize;
            CurrentFillCount = orderStatus.FillCount;
            AverageFillPrice = orderStatus.AverageFillPrice;
            FirstTransactionTimeFromGateway = orderStatus.FirstTransactionTime;
            LastTransactionTimeFromGateway = orderStatus.LastTransactionTime;
            FirstBusinessDay = orderStatus.FirstBusinessDay;
            LastBusinessDay = orderStatus.LastBusinessDay;
            // Request flags follow the gateway state: a status in InModify or InCancel keeps them
            // set, and any other state clears them. A pending chain change is always cleared.
            ModifyRequestSent = _state == OrderState.InModify;
            CancelRequestSent = _state == OrderState.InCancel;
            _chainModifyRequestSent = false;
            // Pending action guids survive while the order is working or parked; otherwise they
            // are dropped, and RejectAction returns false for them.
            if (!this.InWorkingState() && _state != OrderState.ParkedByGateway)
            {
                _pendingActions.Clear();
            }
        }

        /// <summary>
        /// Whether the gateway holds the order and no request on it is in transit.
        /// </summary>
        private bool isAtGateway()
        {
            // InTransit, InModify and InCancel are excluded, so modify and chain change are
            // refused while a request travels.
            return _state == OrderState.InOrderBook || _state == OrderState.ParkedByGateway || _state == OrderState.Contingent ||
                   _state == OrderState.ActiveAt;
        }

        private void onChanged()
        {
            // The handler is copied first so that an unsubscription on another thread between the
            // null check and the call cannot turn it null.
            var handler = Changed;
            if (handler != null)
            {
                handler(this);
            }
        }
    }
}
