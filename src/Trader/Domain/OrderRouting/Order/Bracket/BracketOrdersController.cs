/*
 * Keeps bracket orders on the client. For each entry order (the first leg) it holds a chain of
 * parked target and stop-loss legs, and when fills arrive it sends real exit orders sized to those
 * fills. Callers register a bracket with CreateBracketOrderChain, then feed order updates and
 * trailing prices through UpdateBracketOrders and UpdateSecondLegPrice. These calls reprice or
 * resize the parked legs, collect new fill transactions, and then either place a new one- or
 * two-leg compound order or modify one already placed. Several dictionaries keyed by client GUIDs
 * tie together first legs, parked legs, placed legs, seen transactions and deferred fill sizes, so
 * entries are added and removed in step, and each chain change is reported through
 * BracketOrderChanged.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.OrderRouting.Order.ClientSideOrderUtility;
using QUAREVIA.Trader.Domain.OrderRouting.Order.Chain;
using QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement;
using QUAREVIA.Trader.Domain.OrderRouting.Transaction;

#endregion

namespace QUAREVIA.Trader.Domain.OrderRouting.Order.Bracket
{
    /// <summary>
    /// None of the dictionaries below is locked, so every call, including order Changed callbacks,
    /// reads and writes the shared state directly.
    /// </summary>
    internal sealed class BracketOrderControllerImpl : IBracketOrdersController
    {
        #region Constants and non-publick fields

        /// <summary>
        /// Group id passed to the MifidIIAlgorithmId factory for every exit order that
        /// placeBracketOrderChain sends.
        /// </summary>
        private const string MIFIDII_BRACKETS_ALGO_GROUP_ID = "QUAREVIABracket001";
        /// <summary>
        /// Turns an algorithm description into a concrete id inside updateAlgorithmId.
        /// </summary>
        private readonly AlgorithmIdEngine _algorithmIdEngine;

        /// <summary>
        /// Parked-leg chain per first leg, keyed by the first leg's GuidFromClient. A key being
        /// present is what makes a bracket live, and isSecondsLegCancelled treats a missing key as
        /// cancelled.
        /// </summary>
        private readonly Dictionary<Guid, IOrderChain> _collectionBracketOrderChainRootsByGuid =
            new Dictionary<Guid, IOrderChain>();

        /// <summary>
        /// Action GUIDs of exit orders actually sent, per first-leg GUID. The list is created on
        /// first use with room for a target and a stop, and it grows by up to two entries each time
        /// a fresh chain is placed.
        /// </summary>
        private readonly Dictionary<Guid, IList<Guid>> _collectionBracketPlacedOrderByFirstLegGuid =
            new Dictionary<Guid, IList<Guid>>();

        /// <summary>
        /// Reverse map from any second-leg GUID to its first-leg GUID. Parked client-only legs are
        /// added in createSecondLegOrderForOrderChain, and placed legs are added by action GUID in
        /// addSecondLegOrderToOrderChain; UpdateBracketOrders uses this map to recognise second-leg
        /// updates.
        /// </summary>
        private readonly Dictionary<Guid, Guid> _collectionBracketFirstLegBySecondLegGuid = new Dictionary<Guid, Guid>();

        /// <summary>
        /// First legs keyed by their GuidFromClient. Every add and remove here is paired with the
        /// same key in the chain dictionary, and the unchecked indexers elsewhere rely on that
        /// pairing.
        /// </summary>
        private readonly Dictionary<Guid, FirstLeg> _collectionBracketOrders = new Dictionary<Guid, FirstLeg>();

        /// <summary>
        /// Each transaction already handled, keyed by TransactionId. A repeated order update that
        /// still carries old fills or modify rejections therefore does not place or resize legs
        /// twice.
        /// </summary>
        private readonly Dictionary<GatewayId, ITransaction> _collectionBracketOrderTransaction =
            new Dictionary<GatewayId, ITransaction>();

        /// <summary>
        /// Fill size that could not yet be applied to a placed exit leg because its size was not
        /// modifiable, keyed by the GUID of that leg's parent chain. Amounts add up across fills
        /// until processPendingModificationOrderChanaged consumes them.
        /// </summary>
        private readonly Dictionary<Guid, int> _collectionNotAppliedFillSize = new Dictionary<Guid, int>();

        #endregion

        public BracketOrderControllerImpl(AlgorithmIdEngine algorithmIdEngine)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(algorithmIdEngine, "algorithmIdEngine");
            _algorithmIdEngine = algorithmIdEngine;
        }

        #region IBracketOrdersController Members

        /// <summary>
        /// Raised with the affected chain after every change, through bracketOrderChanged.
        /// </summary>
        public event Action<IOrderChain> BracketOrderChanged;

        /// <summary>
        /// Returns the dictionary's live value collection, so enumerating it while a bracket is
        /// added or removed makes the enumerator throw.
        /// </summary>
        public IEnumerable<IOrderChain> BracketOrderChainCollection
        {
            [DebuggerStepThrough]
            get { return _collectionBracketOrderChainRootsByGuid.Values; }
        }

        /// <summary>
        /// Registers a bracket without sending anything. Each requested exit leg is built as a
        /// parked client-only order, priced from the first leg and the given distances, and the
        /// target leg is added before the stop-loss leg. offsetInPrice is passed negated to the
        /// chain, and registering the same first-leg GUID twice throws from Dictionary.Add.
        /// </summary>
        public void CreateBracketOrderChain(
            FirstLeg firstLeg,
            ScaledPrice stopLossOrderDistance,
            ScaledPrice targetOrderDistance,
            int offsetTicks,
            OrderType stopLossOrderType,
            OrderModifier stopLossOrderModifier,
            OrderModifier targetOrderModifier,
            bool hasStopLossOrder,
            bool hasTargetOrder,
            int threshold,
            int visibleSize,
            bool offsetInPrice, SpeculationType? stopLossOrderSpeculationType = null,
            SpeculationType? targetOrderSpeculationType = null)
        {
            var orderChain = new CompoundChain(firstLeg.GuidFromClient, CompoundItemType.WaitUntilFilledOnce, !offsetInPrice);
            if (hasTargetOrder)
            {
                PlaceOrderMessage placeMessageForTargetOrder = BracketOrderUtils.GetPlaceMessageForTargetOrder(
                    firstLeg,
                    targetOrderDistance, targetOrderModifier,
                    visibleSize, targetOrderSpeculationType);
                createSecondLegOrderForOrderChain(firstLeg, placeMessageForTargetOrder, orderChain);
            }
            if (hasStopLossOrder)
            {
                PlaceOrderMessage placeMessageForStopLossOrder =
                    BracketOrderUtils.GetPlaceMessageForStopLossOrder(firstLeg,
                                                                      stopLossOrderDistance,
                                                                      offsetTicks,
                                                                      stopLossOrderType,
                                                                      stopLossOrderModifier,
                                                                      threshold, stopLossOrderSpeculationType);
                createSecondLegOrderForOrderChain(firstLeg, placeMessageForStopLossOrder, orderChain);
            }

            // Both dictionaries use the same first-leg GUID, and later lookups index them both
            // without checking.
            _collectionBracketOrderChainRootsByGuid.Add(firstLeg.GuidFromClient, orderChain);
            _collectionBracketOrders.Add(firstLeg.GuidFromClient, firstLeg);

            bracketOrderChanged(orderChain);
        }

        /// <summary>
        /// Routes each incoming order update. First legs go to updateBracketOrder, which resizes
        /// and reprices the parked legs and processes fills. An update for a second leg either
        /// spreads a rejection to the whole bracket or is checked for rejected modifications.
        /// Orders that are neither are ignored, and a null or empty list does nothing.
        /// </summary>
        public void UpdateBracketOrders(IList<IOrder> orders)
        {
            if (!EnumerableUtility.IsNullOrEmpty(orders))
            {
                foreach (IOrder order in orders)
                {
                    if (_collectionBracketOrders.ContainsKey(order.GuidFromClient))
                    {
                        updateBracketOrder(order);
                    }
                    else if (_collectionBracketFirstLegBySecondLegGuid.ContainsKey(order.GuidFromClient))
                    {
                        // Both rejection kinds set every parked leg of the bracket to the
                        // client-only state RejectedByGateway and raise the event once.
                        if (order.State == OrderState.RejectedByGateway ||
                            order.State == OrderState.RejectedByFCM)
                        {
                            Guid firstLeg = _collectionBracketFirstLegBySecondLegGuid[order.GuidFromClient];
                            IOrderChain orderChain = _collectionBracketOrderChainRootsByGuid[firstLeg];
                            foreach (IOrder childOrder in orderChain.GetAllOrdersList())
                            {
                                childOrder.UpdateClientOnlyOrderState(OrderState.RejectedByGateway);
                            }

                            bracketOrderChanged(orderChain);
                        }
                        else
                        {
                            // Any other state of a second leg is checked for modify rejections,
                            // which can lead to a fresh exit chain.
                            updateModifiedTransaction(order);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies trailing prices to first legs only. updateBracketOrder picks the trailing limit
        /// or trailing stop price by the first leg's type and moves the parked legs with it.
        /// </summary>
        public void UpdateSecondLegPrice(IEnumerable<GatewayTrailingPrice> trailingPrice)
        {
            if (!EnumerableUtility.IsNullOrEmpty(trailingPrice))
            {
                foreach (GatewayTrailingPrice price in trailingPrice)
                {
                    if (_collectionBracketOrderChainRootsByGuid.ContainsKey(price.GuidFromClient))
                    {
                        updateBracketOrder(price);
                    }
                }
            }
        }

        /// <summary>
        /// Re-keys a bracket whose first leg is replaced by a market order under a new GUID. The
        /// FirstLeg object is changed in place, and a new chain under the new GUID receives the
        /// existing parked legs' chain items. The event fires while both keys are still present;
        /// afterwards the old keys are removed and each second-leg mapping that pointed at the old
        /// GUID is redirected. An unknown oldGuid does nothing.
        /// </summary>
        public void ConvertToMarket(Guid newGuid, Guid oldGuid)
        {
            if (_collectionBracketOrders.ContainsKey(oldGuid))
            {
                FirstLeg firstLeg = _collectionBracketOrders[oldGuid];
                firstLeg.GuidFromClient = newGuid;
                firstLeg.Type = OrderType.Market;
                ICollection<IOrder> allOrdersList =
                    _collectionBracketOrderChainRootsByGuid[oldGuid].GetAllOrdersList();
                // Unlike CreateBracketOrderChain, this chain is built without a third argument, so
                // it takes the constructor's default.
                IOrderChain orderChain = new CompoundChain(firstLeg.GuidFromClient, CompoundItemType.WaitUntilFilledOnce);
                foreach (IOrder order in allOrdersList)
                {
                    orderChain.AddOrReplace(order.OrderChain);
                }
                _collectionBracketOrderChainRootsByGuid.Add(firstLeg.GuidFromClient, orderChain);
                _collectionBracketOrders.Add(firstLeg.GuidFromClient, firstLeg);

                bracketOrderChanged(orderChain);

                _collectionBracketOrderChainRootsByGuid.Remove(oldGuid);
                _collectionBracketOrders.Remove(oldGuid);

                // ToList takes a snapshot of the matching keys before the dictionary is written to
                // through its indexer.
                foreach (Guid secondLegGuid in _collectionBracketFirstLegBySecondLegGuid
                    .Where(pair => pair.Value == oldGuid).Select(pair => pair.Key).ToList())
                {
                    _collectionBracketFirstLegBySecondLegGuid[secondLegGuid] = newGuid;
                }
            }
        }

        /// <summary>
        /// Returns the parked legs of a first leg, or an empty list for an unknown GUID.
        /// </summary>
        public IEnumerable<IOrder> GetSecondLegs(Guid guidFromClient)
        {
            return _collectionBracketOrderChainRootsByGuid.ContainsKey(guidFromClient)
                       ? _collectionBracketOrderChainRootsByGuid[guidFromClient].GetAllOrdersList()
                       : new List<IOrder>(0);
        }

        /// <summary>
        /// Guid.Empty means the GUID is not a known second leg, whether parked or placed.
        /// </summary>
        public Guid GetFirstLegId(Guid guidFromClient)
        {
            return _collectionBracketFirstLegBySecondLegGuid.ContainsKey(guidFromClient)
                       ? _collectionBracketFirstLegBySecondLegGuid[guidFromClient]
                       : Guid.Empty;
        }

        /// <summary>
        /// Returns the stored list of placed exit-order GUIDs, which keeps growing as more chains
        /// are placed, or a new empty list when nothing has been placed.
        /// </summary>
        public IEnumerable<Guid> GetPlacedOrderId(Guid guidFromClient)
        {
            IList<Guid> placedId;
            return _collectionBracketPlacedOrderByFirstLegGuid.TryGetValue(guidFromClient, out placedId)
                       ? placedId
                       : new List<Guid>();
        }

        /// <summary>
        /// Cancels the parked legs (this step does nothing if they are already cancelled), then
        /// forgets the bracket. The parked-leg mappings, the chain and the first leg are removed,
        /// and the event fires again with the removed chain. The GUID must be a registered first
        /// leg, otherwise the indexer throws. Mappings and lists for exit orders already placed are
        /// not touched.
        /// </summary>
        public void CancelSecondLegsOrder(Guid guidFromClient)
        {
            cancelSecondLegsOrder(guidFromClient);
            IOrderChain orderChain = _collectionBracketOrderChainRootsByGuid[guidFromClient];
            foreach (IOrder order in orderChain.GetAllOrdersList())
            {
                _collectionBracketFirstLegBySecondLegGuid.Remove(order.GuidFromClient);
            }
            _collectionBracketOrderChainRootsByGuid.Remove(guidFromClient);
            _collectionBracketOrders.Remove(guidFromClient);
            bracketOrderChanged(orderChain);
        }

        /// <summary>
        /// Sets each parked leg's client-only state to Cancelled and raises the event; nothing goes
        /// to the order manager. It returns at once when the chain is missing or all existing legs
        /// are already cancelled, so repeated calls raise no extra events.
        /// </summary>
        public void cancelSecondLegsOrder(Guid guidFromClient)
        {
            if (isSecondsLegCancelled(guidFromClient))
            {
                return;
            }

            IOrderChain chain = _collectionBracketOrderChainRootsByGuid[guidFromClient];
            foreach (IOrder order in chain.GetAllOrdersList())
            {
                order.UpdateClientOnlyOrderState(OrderState.Cancelled);
            }
            bracketOrderChanged(chain);
        }

        #endregion

        #region Implementation details

        /// <summary>
        /// Builds a client-only order from the message, parks it and wraps it in its own chain item
        /// before attaching it to the bracket chain. Its GUID is recorded so that later updates for
        /// it are treated as second-leg updates.
        /// </summary>
        private void createSecondLegOrderForOrderChain(
            FirstLeg firstLeg, PlaceOrderMessage placeOrderMessage, IOrderChain mainChain)
        {
            IOrder secondLegOrder = ClientSideOrderFactory.CreateClientOnlyOrder(placeOrderMessage);
            secondLegOrder.UpdateClientOnlyOrderState(OrderState.ParkedBracketOrder);
            secondLegOrder.OrderChain = new OrderChainItem(secondLegOrder, false);

            mainChain.AddOrReplace(secondLegOrder.OrderChain);

            _collectionBracketFirstLegBySecondLegGuid.Add(secondLegOrder.GuidFromClient, firstLeg.GuidFromClient);
        }

        /// <summary>
        /// Changed handler that retries a size change deferred because a placed exit leg could not
        /// be resized. It unsubscribes once nothing is pending, or once the leg has no outstanding
        /// modify request; while a modify is still in flight it stays subscribed. When ready, it
        /// either modifies the legs with the accumulated size or, if they no longer qualify, places
        /// a fresh chain at the old prices.
        /// </summary>
        private void processPendingModificationOrderChanaged(IOrder secondLegOrder)
        {
            if (secondLegOrder == null)
            {
                return;
            }

            int pendingFillSize;
            // The pending amount is keyed by the leg's parent chain GUID, the same key
            // placeBracketOrderChainByFill used when it deferred the fill.
            if (!_collectionNotAppliedFillSize.TryGetValue(secondLegOrder.OrderChain.Parent.GuidFromClient,
                                                           out pendingFillSize))
            {
                secondLegOrder.Changed -= processPendingModificationOrderChanaged;
                return;
            }

            // When ModifyRequestSent is true an earlier modify is still outstanding, so the
            // handler stays subscribed and waits for the next change.
            if (!secondLegOrder.ModifyRequestSent)
            {
                secondLegOrder.Changed -= processPendingModificationOrderChanaged;

                // Target and stop legs come from the changed order's own lookups, not from the
                // parked chain.
                IOrder targetOrder = secondLegOrder.GetTargetOrder();
                IOrder stopOrder = secondLegOrder.GetStopLossOrder();

                // Market price for the leg's symbol and side. A leg sitting exactly at this price
                // fails the test below and sends processing to the fresh-chain branch.
                ScaledPrice marketPrice = InstrumentUtilities.GetMarketPrice(secondLegOrder.Symbol,
                                                                             secondLegOrder.Side);
                // An in-place resize needs each existing leg to be working, unfilled and away from
                // the market price; a missing leg passes its half of the test.
                if (((targetOrder == null) ||
                     (targetOrder.InWorkingState() && (targetOrder.CurrentFillSize == 0) &&
                      (targetOrder.PrimaryPrice.DecimalPrice != marketPrice.DecimalPrice))) &&
                    ((stopOrder == null) ||
                     (stopOrder.InWorkingState() && (stopOrder.CurrentFillSize == 0) &&
                      (stopOrder.PrimaryPrice.DecimalPrice != marketPrice.DecimalPrice))))
                {
                    // A leg that still cannot be resized re-arms the wait on that leg and keeps
                    // the pending amount for its next change.
                    if ((targetOrder != null) && !targetOrder.SizeCanBeModified())
                    {
                        targetOrder.Changed += processPendingModificationOrderChanaged;
                        return;
                    }
                    if ((stopOrder != null) && !stopOrder.SizeCanBeModified())
                    {
                        stopOrder.Changed += processPendingModificationOrderChanaged;
                        return;
                    }

                    // The pending amount is cleared before sending so that a later change event
                    // does not apply it again.
                    _collectionNotAppliedFillSize.Remove(secondLegOrder.OrderChain.Parent.GuidFromClient);
                    Guid firstLegGuid;
                    // The first leg is found through the placed leg's action GUID. If that mapping
                    // is gone, the handler returns with the pending size already cleared.
                    if (!_collectionBracketFirstLegBySecondLegGuid.TryGetValue(secondLegOrder.GuidFromClient,
                                                                               out firstLegGuid))
                    {
                        return;
                    }
                    FirstLeg firstLeg = _collectionBracketOrders[firstLegGuid];
                    int? visibleSize = null;
                    // Only an iceberg target leg gets a visible size, taken from the first leg;
                    // the stop leg is modified with null.
                    if (targetOrder != null && targetOrder.Modifier.HasIcebergOrderFlag)
                    {
                        visibleSize = firstLeg.VisibleSizeTargetOrder;
                    }
                    AlgorithmId algorithmId = updateAlgorithmId(firstLeg);

                    // Both legs get the same accumulated size; for example, deferred fills of 3
                    // and 2 make one modify with 5 for each existing leg.
                    // sendModifyPlacedBracketOrderChain skips a null leg.
                    sendModifyPlacedBracketOrderChain(targetOrder, pendingFillSize, visibleSize,
                                                      algorithmId);
                    sendModifyPlacedBracketOrderChain(stopOrder, pendingFillSize, null, algorithmId);
                }
                else
                {
                    // Legs that filled, stopped working or reached the market price are left
                    // alone, and a new chain sized by the pending amount is placed at their
                    // prices.
                    _collectionNotAppliedFillSize.Remove(secondLegOrder.OrderChain.Parent.GuidFromClient);
                    placeBracketOrderChainByOldChain(secondLegOrder, pendingFillSize);
                }
            }
        }

        /// <summary>
        /// Turns one fill price group of the first leg into exit orders. Exit prices come from the
        /// fill price and the configured distances when the chain accepts price changes, otherwise
        /// from the parked legs. It first tries to enlarge an already placed pair at exactly those
        /// prices, and places a new chain only if none matches. Nothing happens once the parked
        /// legs are cancelled or the bracket is gone.
        /// </summary>
        private void placeBracketOrderChainByFill(decimal fillPrice, int fillSize, Guid firstLegGuid)
        {
            if (isSecondsLegCancelled(firstLegGuid))
            {
                return;
            }

            IOrderChain orderChain = _collectionBracketOrderChainRootsByGuid[firstLegGuid];
            ICollection<IOrder> orders = orderChain.GetAllOrdersList();
            FirstLeg firstLeg = _collectionBracketOrders[firstLegGuid];
            IOrder targetOrder = orders.GetTargetOrder();
            IOrder stopLossOrder = orders.GetStopLossOrder();

            ScaledPrice price = ScaledPrice.CreateScaledPriceSafe(fillPrice);
            // ts1 is the target price and ts the stop price for this fill; both are compared with
            // the placed legs below.
            ScaledPrice ts1 = targetOrder == null
                                  ? null
                                  : orderChain.IsChildrenAcceptPriceChange
                                        ? getPriceForTargetChildLeg(targetOrder, price, firstLeg)
                                        : targetOrder.PrimaryPrice;
            ScaledPrice ts = stopLossOrder == null
                                 ? null
                                 : orderChain.IsChildrenAcceptPriceChange
                                       ? getPriceForStopChildLeg(stopLossOrder, price, firstLeg)
                                       : stopLossOrder.PrimaryPrice;

            IList<Guid> placedChainOrder;
            if (!_collectionBracketPlacedOrderByFirstLegGuid.TryGetValue(firstLeg.GuidFromClient,
                                                                         out placedChainOrder))
            {
                placedChainOrder = new List<Guid>(2);
                _collectionBracketPlacedOrderByFirstLegGuid.Add(firstLeg.GuidFromClient, placedChainOrder);
            }
            // Each earlier placed GUID is looked up through the order manager, and GUIDs it no
            // longer knows are skipped.
            foreach (Guid secondLegGuid in placedChainOrder)
            {
                IOrder secondLegOrder = ComponentHome<IOrderManager>.GetComponent().
                    GetOrderBiz(new OrderKey(secondLegGuid, firstLeg.AccountId));
                if (secondLegOrder != null)
                {
                    IOrder secondLegChildTargetOrder = secondLegOrder.GetTargetOrder();
                    IOrder secondLegChildStopLossOrder = secondLegOrder.GetStopLossOrder();

                    // A placed pair matches when each leg present is working, unfilled and at the
                    // same price this fill would produce. A null computed price, or a missing
                    // placed leg, counts as matching.
                    if (((secondLegChildTargetOrder == null) || ((ts1 == null) ||
                                                                 ((secondLegChildTargetOrder.PrimaryPrice.
                                                                       DecimalPrice == ts1.DecimalPrice) &&
                                                                  secondLegChildTargetOrder.InWorkingState() &&
                                                                  (secondLegChildTargetOrder.CurrentFillSize == 0)))) &&
                        ((secondLegChildStopLossOrder == null) || ((ts == null) ||
                                                                   ((secondLegChildStopLossOrder.PrimaryPrice.
                                                                         DecimalPrice == ts.DecimalPrice) &&
                                                                    secondLegChildStopLossOrder.InWorkingState() &&
                                                                    (secondLegChildStopLossOrder.CurrentFillSize == 0)))))
                    {
                        // If the matching target leg cannot be resized now, the fill size is added
                        // to the pending total for its parent chain and the handler waits on the
                        // leg's Changed event. Nothing is placed; for example, a pending 2 plus a
                        // fill of 3 stores 5.
                        if (secondLegChildTargetOrder != null &&
                            !secondLegChildTargetOrder.SizeCanBeModified())
                        {
                            int notAppliedFillSize;
                            _collectionNotAppliedFillSize.TryGetValue(
                                secondLegChildTargetOrder.OrderChain.Parent.GuidFromClient,
                                out notAppliedFillSize);
                            notAppliedFillSize += fillSize;
                            _collectionNotAppliedFillSize[secondLegChildTargetOrder.OrderChain.Parent.GuidFromClient] =
                                notAppliedFillSize;
                            secondLegChildTargetOrder.Changed += processPendingModificationOrderChanaged;
                            return;
                        }
                        // The same deferral applies to the stop-loss leg, reached only when the
                        // target leg was resizable or absent.
                        if (secondLegChildStopLossOrder != null &&
                            !secondLegChildStopLossOrder.SizeCanBeModified())
                        {
                            int notAppliedFillSize;
                            _collectionNotAppliedFillSize.TryGetValue(
                                secondLegChildStopLossOrder.OrderChain.Parent.GuidFromClient,
                                out notAppliedFillSize);
                            notAppliedFillSize += fillSize;
                            _collectionNotAppliedFillSize[
                                secondLegChildStopLossOrder.OrderChain.Parent.GuidFromClient] = notAppliedFillSize;
                            secondLegChildStopLossOrder.Changed += processPendingModificationOrderChanaged;
                            return;
                        }

                        // A placed order with neither leg ends the search, so processing falls
                        // through to placing a new chain.
                        if ((secondLegChildTargetOrder == null) &&
                            (secondLegChildStopLossOrder == null))
                        {
                            break;
                        }

                        int? visibleSize = secondLegChildTargetOrder != null &&
                                           (secondLegChildTargetOrder.Modifier.HasIcebergOrderFlag)
                                               ? firstLeg.VisibleSizeTargetOrder
                                               : (int?) null;

                        AlgorithmId algorithmId = updateAlgorithmId(firstLeg);

                        // The matched legs are modified with this fill's size, and the method
                        // returns without placing anything new.
                        sendModifyPlacedBracketOrderChain(secondLegChildTargetOrder, fillSize, visibleSize, algorithmId);
                        sendModifyPlacedBracketOrderChain(secondLegChildStopLossOrder, fillSize, null, algorithmId);

                        return;
                    }
                }
            }
            // No placed pair matched, so new exit orders are placed for exactly this fill's size.
            placeBracketOrderChain(targetOrder, stopLossOrder, firstLeg, ts1, ts, fillSize);
        }

        /// <summary>
        /// A buy target sits below the reference price and a sell target above it. For example,
        /// reference 100.00 and distance 2.00 give 98.00 for a buy target and 102.00 for a sell
        /// target.
        /// </summary>
        private ScaledPrice getPriceForTargetChildLeg(IOrder targetLeg, ScaledPrice price, FirstLeg firstLeg)
        {
            return targetLeg.Side == OrderSide.Buy
                       ? price - firstLeg.DistanceTargetOrder
                       : price + firstLeg.DistanceTargetOrder;
        }

        /// <summary>
        /// The stop mirrors the target: with reference 100.00 and distance 1.50, a buy stop is
        /// 101.50 and a sell stop 98.50.
        /// </summary>
        private ScaledPrice getPriceForStopChildLeg(IOrder stopLeg, ScaledPrice price, FirstLeg firstLeg)
        {
            return stopLeg.Side == OrderSide.Buy
                       ? price + firstLeg.DistanceStopLossOrder
                       : price - firstLeg.DistanceStopLossOrder;
        }

        /// <summary>
        /// Places a new chain that copies the given order's leg prices but uses the given size. It
        /// does nothing if the order is not a known second leg.
        /// </summary>
        private void placeBracketOrderChainByOldChain(IOrder order, int size)
        {
            IOrder targetLeg = order.GetTargetOrder();
            IOrder stopLossLeg = order.GetStopLossOrder();

            Guid firstLegGuid;
            if (!_collectionBracketFirstLegBySecondLegGuid.TryGetValue(order.GuidFromClient, out firstLegGuid))
            {
                return;
            }
            FirstLeg firstLeg = _collectionBracketOrders[firstLegGuid];

            placeBracketOrderChain(targetLeg, stopLossLeg, firstLeg, targetLeg != null ? targetLeg.PrimaryPrice : null,
                                   stopLossLeg != null ? stopLossLeg.PrimaryPrice : null,
                                   size);
        }

        /// <summary>
        /// Builds place messages for the legs present and records their action GUIDs as placed legs
        /// of the first leg. Each message gets both algorithm ids and is marked non-manual, then
        /// one compound order is sent: two legs go out as an order-cancels-order pair, one leg as a
        /// single bracket leg. Placement stops if any earlier placed leg of this first leg was
        /// rejected by the gateway.
        /// </summary>
        private void placeBracketOrderChain(IOrder targetLeg, IOrder stopLossLeg, FirstLeg firstLeg, ScaledPrice targetPrice, ScaledPrice stopLossPrice, int size)
        {     
            if (hasSecondLegRejectedOrders(firstLeg))
            {
                return;
            }

            // Account, symbol, side, duration, good-till date, modifier, visible size and
            // speculation type are copied from the leg. Size and price come from the caller, and
            // the trailing peg and place metrics come from the first leg.
            PlaceOrderMessage message1 = targetLeg == null
                                             ? null
                                             : BracketOrderUtils.GetPlaceMessageForTargetOrder(
                                                 targetLeg.AccountId,
                                                 targetLeg.Symbol,
                                                 size,
                                                 targetLeg.Side,
                                                 false,
                                                 targetPrice,
                                                 targetLeg.Duration,
                                                 targetLeg.GoodTillDate,
                                                 targetLeg.Modifier,
                                                 targetLeg.VisibleSize,
                                                 firstLeg.TrailingPeg,
                                                 firstLeg.PlaceOrderMetrics, targetLeg.SpeculationType);

            // The stop message also takes the leg's order type and trigger quantity and the first
            // leg's offset ticks.
            PlaceOrderMessage message2 = stopLossLeg == null
                                             ? null
                                             : BracketOrderUtils.GetPlaceMessageForStopLossOrder(
                                                 stopLossLeg.AccountId,
                                                 stopLossLeg.Symbol,
                                                 size,
                                                 stopLossLeg.Side,
                                                 false,
                                                 stopLossPrice,
                                                 stopLossLeg.Duration,
                                                 stopLossLeg.GoodTillDate,
                                                 stopLossLeg.Type,
                                                 stopLossLeg.Modifier,
                                                 firstLeg.OffsetTick,
                                                 stopLossLeg.TriggerQty,
                                                 firstLeg.PlaceOrderMetrics, stopLossLeg.SpeculationType);

            // The GUIDs are recorded before the compound order is sent, so updates for the new
            // legs are already mapped to this first leg.
            IList<Guid> placedChainOrder;
            if (!_collectionBracketPlacedOrderByFirstLegGuid.TryGetValue(firstLeg.GuidFromClient, out placedChainOrder))
            {
                placedChainOrder = new List<Guid>(2);
                _collectionBracketPlacedOrderByFirstLegGuid.Add(firstLeg.GuidFromClient, placedChainOrder);
            }

            addSecondLegOrderToOrderChain(placedChainOrder, firstLeg, message1);
            addSecondLegOrderToOrderChain(placedChainOrder, firstLeg, message2);

            AlgorithmId algorithmId = updateAlgorithmId(firstLeg);
            MifidIIAlgorithmId mifidIIAlgorithmId =
                MifidIIAlgorithmId.CreateQuareviaGeneratedAlgorithmId(MIFIDII_BRACKETS_ALGO_GROUP_ID);

            // The same AlgorithmId and MifidIIAlgorithmId go on each message and on the action
            // options.
            if (message1 != null && message2 != null)
            {
                message1.AlgorithmId = algorithmId;
                message1.MifidIIAlgorithmId = mifidIIAlgorithmId;
                message1.ManualOrder = false;
                message2.AlgorithmId = algorithmId;
                message2.MifidIIAlgorithmId = mifidIIAlgorithmId;
                message2.ManualOrder = false;
                ComponentHome<IOrderManager>.GetComponent().
                    PlaceCompoundOrder(CompoundOrderType.OrderCancelsOrder, Guid.Empty, new[] {message1, message2},
                                       new OrderActionOptions
                                           {
                                               AlgorithmId = algorithmId,
                                               MifidIIAlgorithmId = mifidIIAlgorithmId,
                                               ManualOrder = false
                                           });
            }
            else
            {
                PlaceOrderMessage This = message1 ?? message2;
                This.AlgorithmId = algorithmId;
                This.MifidIIAlgorithmId = mifidIIAlgorithmId;
                This.ManualOrder = false;
                ComponentHome<IOrderManager>.GetComponent().
                    PlaceCompoundOrder(CompoundOrderType.BracketSingleLegOrder, Guid.Empty, new[] {This},
                                       new OrderActionOptions
                                           {
                                               AlgorithmId = algorithmId,
                                               MifidIIAlgorithmId = mifidIIAlgorithmId,
                                               ManualOrder = false
                                           });
            }
        }

        /// <summary>
        /// Returns true when any order placed for this first leg is currently RejectedByGateway;
        /// RejectedByFCM does not count. Orders the manager no longer knows are ignored, and a
        /// first leg with nothing placed yet returns false.
        /// </summary>
        private bool hasSecondLegRejectedOrders(FirstLeg firstLeg)
        {
            IList<Guid> placedChainOrder;
            if (!_collectionBracketPlacedOrderByFirstLegGuid.TryGetValue(firstLeg.GuidFromClient, out placedChainOrder))
            {
                return false;
            }
            foreach (Guid secondLegGuid in placedChainOrder)
            {
                IOrder secondLegChildOrder = ComponentHome<IOrderManager>.GetComponent().
                    GetOrderBiz(new OrderKey(secondLegGuid, firstLeg.AccountId));
                if (secondLegChildOrder != null && secondLegChildOrder.State == OrderState.RejectedByGateway)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A null message stands for a leg the bracket lacks and is skipped. Dictionary.Add throws
        /// if the action GUID is already mapped.
        /// </summary>
        private void addSecondLegOrderToOrderChain(
            IList<Guid> placedChainOrder, FirstLeg firstLeg, PlaceOrderMessage placeOrderMessage)
        {
            if (placeOrderMessage == null)
            {
                return;
            }
            placedChainOrder.Add(placeOrderMessage.ActionGuid);
            _collectionBracketFirstLegBySecondLegGuid.Add(placeOrderMessage.ActionGuid, firstLeg.GuidFromClient);
        }


        /// <summary>
        /// A limit first leg follows the trailing limit price, and any other type follows the
        /// trailing stop price. updateBracketOrderPrice then shifts the parked legs by the
        /// configured distances.
        /// </summary>
        private void updateBracketOrder(GatewayTrailingPrice trailingPrice)
        {
            ScaledPrice price = _collectionBracketOrders[trailingPrice.GuidFromClient].Type == OrderType.Limit
                                    ? trailingPrice.TrailingLimitPrice
                                    : trailingPrice.TrailingStopPrice;
            updateBracketOrderPrice(trailingPrice.GuidFromClient, price);
            bracketOrderChanged(_collectionBracketOrderChainRootsByGuid[trailingPrice.GuidFromClient]);
        }

        /// <summary>
        /// Handles an update of a first leg. Parked legs are resized first. In a final state, the
        /// fills are then turned into exit orders and the remaining parked legs are cancelled.
        /// Otherwise the legs are repriced from the order's limit, stop or market price, new fills
        /// are processed and the event is raised.
        /// </summary>
        private void updateBracketOrder(IOrder order)
        {
            updateBracketOrderSize(order.GuidFromClient, order.Size, order.Size - order.CurrentFillSize);
            // Final states are rejected by either side, expired, cancelled, busted and filled.
            // updateTransaction runs before removeBracketOrders so the last fills still place
            // exits before the parked legs are cancelled.
            if (order.State == OrderState.RejectedByGateway || order.State == OrderState.RejectedByFCM ||
                order.State == OrderState.Expired || order.State == OrderState.Cancelled ||
                order.State == OrderState.Busted || order.State == OrderState.Filled)
            {
                updateTransaction(order);
                removeBracketOrders(order.GuidFromClient, order.AccountId);
                return;
            }

            // For order types other than limit, stop, stop-limit and market, this zero unscaled
            // price is what gets passed on.
            ScaledPrice orderPrice = new ScaledPrice(DecimalPriceScale.None, 0);
            switch (order.Type)
            {
                case OrderType.Limit:
                    orderPrice = order.LimitPrice;
                    break;
                case OrderType.Stop:
                case OrderType.StopLimit:
                    orderPrice = order.StopPrice;
                    break;
                case OrderType.Market:
                    orderPrice = InstrumentUtilities.GetMarketPrice(order.Symbol, order.Side);
                    break;
            }
            // Parked legs are repriced before fills are processed; when the chain does not accept
            // price changes, updateBracketOrderPrice leaves their prices unchanged.
            updateBracketOrderPrice(order.GuidFromClient, orderPrice);
            updateTransaction(order);
            bracketOrderChanged(_collectionBracketOrderChainRootsByGuid[order.GuidFromClient]);
        }

        /// <summary>
        /// Stores the new price on the first leg, where a null price keeps the old one. Only when
        /// the chain accepts price changes does it rebuild each parked leg's price from that price
        /// and the first leg's distances. For trailing legs it also recomputes the trailing offset,
        /// and for a stop-limit leg it derives the limit from the offset ticks.
        /// </summary>
        private void updateBracketOrderPrice(Guid guidFromClient, ScaledPrice price)
        {
            FirstLeg firstLeg = _collectionBracketOrders[guidFromClient];
            firstLeg.PrimaryPrice = price ?? firstLeg.PrimaryPrice;
            IOrderChain orderChain = _collectionBracketOrderChainRootsByGuid[guidFromClient];
            if (!orderChain.IsChildrenAcceptPriceChange)
                return;
            ICollection<IOrder> childOrders = orderChain.GetAllOrdersList();
            IOrder targetOrder = childOrders.GetTargetOrder();
            IOrder stopLossOrder = childOrders.GetStopLossOrder();
            if (targetOrder != null)
            {
                // These offsets match getPriceForTargetChildLeg; for example, price 50.25 with
                // distance 0.50 gives 49.75 for a buy target.
                ScaledPrice targetPrice = targetOrder.Side == OrderSide.Buy
                                              ? price - firstLeg.DistanceTargetOrder
                                              : price + firstLeg.DistanceTargetOrder;
                ScaledPrice trailingOffset = targetOrder.TrailOffset;
                if (targetOrder.Modifier.HasTrailingPriceFlag)
                {
                    trailingOffset = InstrumentUtilities.GetTrailLimitOffset(targetOrder.Symbol,
                                                                             targetOrder.Side,
                                                                             targetPrice.DecimalPrice,
                                                                             firstLeg.TrailingPeg);
                }
                targetOrder.ApplyClientOnlyOrder(targetPrice, null, targetOrder.Size, trailingOffset);
            }
            if (stopLossOrder != null)
            {
                ScaledPrice stopPrice = stopLossOrder.Side == OrderSide.Buy
                                            ? price + firstLeg.DistanceStopLossOrder
                                            : price - firstLeg.DistanceStopLossOrder;
                ScaledPrice trailingOffset = stopLossOrder.TrailOffset;
                if (stopLossOrder.Modifier.HasTrailingPriceFlag)
                {
                    trailingOffset = InstrumentUtilities.GetTrailStopOffset(stopLossOrder.Symbol,
                                                                            stopLossOrder.Side,
                                                                            stopPrice.DecimalPrice);
                }

                ScaledPrice limitPrice = stopLossOrder.Type == OrderType.StopLimit
                                             ? BracketOrderUtils.GetStopLimitPrice(firstLeg.Symbol,
                                                                                   firstLeg.OffsetTick,
                                                                                   stopPrice,
                                                                                   stopLossOrder.Side)
                                             : null;
                // For the stop leg, the first argument is the stop-limit price (null for other
                // types) and the second is the stop price; the size is kept.
                stopLossOrder.ApplyClientOnlyOrder(limitPrice, stopPrice, stopLossOrder.Size, trailingOffset);
            }
        }

        /// <summary>
        /// Resizes parked legs only when the first leg's total size changed, setting them to the
        /// first leg's unfilled size. For example, size 10 with 3 filled changed to 8 makes both
        /// legs 5. A fill alone, with the total unchanged, leaves parked sizes as they are.
        /// </summary>
        private void updateBracketOrderSize(Guid guidFromClient, int size, int unfilledSize)
        {
            FirstLeg firstLeg = _collectionBracketOrders[guidFromClient];
            bool sizeChanged = false;
            ICollection<IOrder> orders = _collectionBracketOrderChainRootsByGuid[guidFromClient].GetAllOrdersList();
            IOrder targetOrder = orders.GetTargetOrder();
            IOrder stopLossOrder = orders.GetStopLossOrder();
            if (firstLeg.Size != size)
            {
                firstLeg.Size = size;
                sizeChanged = true;
            }

            if (sizeChanged)
            {
                if (targetOrder != null && unfilledSize != targetOrder.Size)
                {
                    targetOrder.ApplyClientOnlyOrder(targetOrder.LimitPrice, null, unfilledSize,
                                                     targetOrder.TrailOffset);
                }

                if (stopLossOrder != null && unfilledSize != stopLossOrder.Size)
                {
                    stopLossOrder.ApplyClientOnlyOrder(stopLossOrder.LimitPrice, stopLossOrder.StopPrice, unfilledSize,
                                                       stopLossOrder.TrailOffset);
                }
            }
        }

        /// <summary>
        /// Collects fill transactions not seen before, records their ids, groups them by fill price
        /// and places exits once per price with the summed size. For example, new fills of 2 at
        /// 100.5, 3 at 100.5 and 1 at 101 give two calls: size 5 at 100.5 and size 1 at 101.
        /// </summary>
        private void updateTransaction(IOrder order)
        {
            // The cast throws if the order does not implement IOrderInternal.
            var orderInternal = (IOrderInternal) order;
            if (EnumerableUtility.IsNullOrEmpty(orderInternal.Transactions))
            {
                return;
            }

            List<ITransaction> list = orderInternal.Transactions.Where(
                tran =>
                tran.Type == OrderTransactionType.Fill && !_collectionBracketOrderTransaction.ContainsKey(tran.TransactionId))
                .ToList();
            // Ids are recorded before any placement is attempted, so fills that end up deferred or
            // skipped are not handled again.
            foreach (ITransaction tran in list)
            {
                _collectionBracketOrderTransaction.Add(tran.TransactionId, tran);
            }
            foreach (var transGroup in list.GroupBy(tran => tran.FillPrice.DecimalPrice)
                .Select(
                    group =>
                        new {Price = group.Key, Size = group.Sum(grouTran => grouTran.FillSize)}).ToList())
            {
                placeBracketOrderChainByFill(transGroup.Price, transGroup.Size, order.GuidFromClient);
            }
        }

        /// <summary>
        /// Looks for new ModifyRejected transactions on a placed exit order. The rejected increase
        /// is placed as a new chain at the old prices when the legs are left not working with an
        /// exception, and when both legs, if present, have the same size.
        /// </summary>
        private void updateModifiedTransaction(IOrder order)
        {
            var orderInternal = (IOrderInternal) order;
            if (EnumerableUtility.IsNullOrEmpty(orderInternal.Transactions))
            {
                return;
            }
            foreach (ITransaction tran in orderInternal.Transactions)
            {
                if (tran.Type == OrderTransactionType.ModifyRejected &&
                    !_collectionBracketOrderTransaction.ContainsKey(tran.TransactionId))
                {
                    _collectionBracketOrderTransaction.Add(tran.TransactionId, tran);
                    IOrder orderBiz = ComponentHome<IOrderManager>.GetComponent().GetOrderBiz(order.UniqueIdentifier);
                    if (orderBiz != null)
                    {
                        IOrder targetOrder = orderBiz.GetTargetOrder();
                        IOrder stopLossOrder = orderBiz.GetStopLossOrder();
                        if ((targetOrder == null || (!targetOrder.InWorkingState() && targetOrder.HasException)) &&
                            (stopLossOrder == null || (!stopLossOrder.InWorkingState() && stopLossOrder.HasException)) &&
                            ((targetOrder == null) || (stopLossOrder == null) ||
                             (targetOrder.Size == stopLossOrder.Size)))
                        {
                            // The rejected increase is the new size minus the previous one, for
                            // example 6 - 4 = 2; a decrease or no change places nothing.
                            int transactionFillSize = tran.NewOrderSize - tran.PreviousOrderSize;
                            if (transactionFillSize > 0)
                            {
                                placeBracketOrderChainByOldChain(orderBiz, transactionFillSize);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cancels the parked legs after a first leg finishes. This is skipped when the order
        /// manager reports a pending convert-to-market for the order, when the legs are already
        /// cancelled or gone, or when the manager no longer knows the order.
        /// </summary>
        private void removeBracketOrders(Guid guidFromClient, int accountId)
        {
            var orderKey = new OrderKey(guidFromClient, accountId);
            if (ComponentHome<IOrderManager>.GetComponent().WaitConvertToMarket(orderKey) ||
                isSecondsLegCancelled(guidFromClient))
            {
                return;
            }
            IOrder orderBiz = ComponentHome<IOrderManager>.GetComponent().GetOrderBiz(orderKey);
            if (orderBiz == null)
            {
                return;
            }
            cancelSecondLegsOrder(guidFromClient);
        }

        /// <summary>
        /// A missing chain counts as cancelled, as does a chain whose existing legs are all
        /// Cancelled; a chain with no target or stop leg also returns true.
        /// </summary>
        private bool isSecondsLegCancelled(Guid guidFromClient)
        {
            IOrderChain orderChain;
            if (!_collectionBracketOrderChainRootsByGuid.TryGetValue(guidFromClient, out orderChain))
            {
                return true;
            }
            ICollection<IOrder> children = orderChain.GetAllOrdersList();
            IOrder targetOrder = children.GetTargetOrder();
            IOrder stopLossOrder = children.GetStopLossOrder();
            return ((targetOrder == null) || (targetOrder.State == OrderState.Cancelled)) &&
                   ((stopLossOrder == null) || (stopLossOrder.State == OrderState.Cancelled));
        }

        /// <summary>
        /// Does nothing for a null leg. Otherwise it sends a modify built from the leg, the size
        /// and the visible size, with the algorithm id set and marked non-manual.
        /// </summary>
        private static void sendModifyPlacedBracketOrderChain(
            IOrder secondLegOrder, int size, int? modifiedVisibleSize, AlgorithmId algorithmId)
        {
            if (secondLegOrder != null)
            {
                ModifyOrderMessage modifyMessageForBracketOrder =
                    BracketOrderUtils.GetModifyBracketOrderMessage(secondLegOrder, size, modifiedVisibleSize);
                modifyMessageForBracketOrder.AlgorithmId = algorithmId;
                modifyMessageForBracketOrder.ManualOrder = false;

                ComponentHome<IOrderManager>.GetComponent().SendOrderAction(modifyMessageForBracketOrder);
            }
        }

        /// <summary>
        /// Uses the first leg's stored id or creates one. A description is replaced by the engine's
        /// id when the engine returns a non-empty one. The result is stored back on the first leg,
        /// so later placements and modifies of the bracket reuse it.
        /// </summary>
        private AlgorithmId updateAlgorithmId(FirstLeg firstLeg)
        {
            AlgorithmId algorithmId = firstLeg.AlgorithmId ?? createAlgorithmIdFor(firstLeg);
            if (algorithmId.IsDescription)
            {
                string newAlgoId = _algorithmIdEngine.GetAlgorithmId(algorithmId.Id);
                if (!string.IsNullOrEmpty(newAlgoId))
                {
                    algorithmId = AlgorithmId.CreateQuareviaGeneratedAlgorithmId(newAlgoId);
                }
            }
            firstLeg.AlgorithmId = algorithmId;
            return algorithmId;
        }

        /// <summary>
        /// Returns the default bracket description, for the engine to resolve, when the account's
        /// enablement for the symbol requires algorithm flagging; otherwise returns
        /// AlgorithmId.Empty.
        /// </summary>
        private static AlgorithmId createAlgorithmIdFor(FirstLeg firstLeg)
        {
            IOrderEnablementProvider orderEnablementProvider = ComponentHome<IOrderEnablementProvider>.GetComponent();
            return orderEnablementProvider.GetContractEnablement(firstLeg.AccountId, firstLeg.Symbol).
                       IsAlgorithmFlaggingRequired
                       ? AlgorithmId.CreateQuareviaGeneratedAlgorithmDescription(AlgorithmIdEngine.
                                                                                BracketDefaultAlgorithmDescription)
                       : AlgorithmId.Empty;
        }

        /// <summary>
        /// Copies the delegate to a local first, so the null check and the call use the same
        /// handler list even if a handler unsubscribes in between.
        /// </summary>
        private void bracketOrderChanged(IOrderChain chain)
        {
            Action<IOrderChain> handler = BracketOrderChanged;
            if (handler != null)
                handler(chain);
        }

        #endregion
    }
}
