namespace QUAREVIA.Trader.Domain.OrderRouting.Order.Bracket
{
    using System;
    
    using QUAREVIA.Trader.Core.ComponentFramework;
    using QUAREVIA.Trader.DataAccess.DataServer.Price;
    using QUAREVIA.Trader.DataAccess.Gateway;
    using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
    using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;
    using QUAREVIA.Trader.Domain.Instruments.Data;
    using QUAREVIA.Trader.Domain.Instruments.InstrumentManager;
    using QUAREVIA.Trader.Domain.Instruments.TimeManager;
    using QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement;
    using Enablements = QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;
    
    /// <summary>
    /// Bracket Order Utilities routuine
    /// </summary>
    internal static class BracketOrderUtils
    {
        /// <summary>
        /// Gets the <see cref="PlaceOrderMessage"/> for the stop loss order.
        /// </summary>
        /// <param name="firstLeg">
        /// The first leg of the order chain.
        /// </param>
        /// <param name="stopLossOrderDistance">
        /// The distance of the stop loss order.
        /// </param>
        /// <param name="offsetTicks">
        /// The offset Tick.
        /// </param>
        /// <param name="stopLossOrderType">
        /// Is it market type or limit type of the stop order.
        /// </param>
        /// <param name="stopLossOrderModifier">
        /// Modifier for the stop loss order.
        /// </param>
        /// <param name="threshold">
        /// Modified threshold for the stop loss order.
        /// </param>
        /// <param name="stopLossOrderSpeculationType">
        /// Speculation type of the stop loss order.
        /// </param>
        /// <returns>
        /// The <see cref="PlaceOrderMessage"/>.
        /// </returns>
        public static PlaceOrderMessage GetPlaceMessageForStopLossOrder(
            FirstLeg firstLeg,
            ScaledPrice stopLossOrderDistance,
            int offsetTicks,
            OrderType stopLossOrderType,
            OrderModifier stopLossOrderModifier,
            int threshold,
            SpeculationType? stopLossOrderSpeculationType = null)
        {
            // The stop loss closes the first leg, so it takes the opposite side.
            OrderSide side = firstLeg.Side == OrderSide.Buy ? OrderSide.Sell : OrderSide.Buy;
            
            // Side effect: the distance and offset are recorded on the first leg as well as used
            // for the message.
            firstLeg.DistanceStopLossOrder = stopLossOrderDistance;
            firstLeg.OffsetTick = offsetTicks;

            // For example, a first leg Buy at 100 with distance 5 gives a Sell stop at 100 - 5 =
            // 95.
            ScaledPrice stopLossOrderOffset = getPrimaryPrice(OrderType.Stop, side, firstLeg.PrimaryPrice, stopLossOrderDistance);

            // The bracket leg is built parked and with no metrics.
            return GetPlaceMessageForStopLossOrder(
                firstLeg.AccountId,
                firstLeg.Symbol,
                firstLeg.Size,
                side,
                true,
                stopLossOrderOffset,
                firstLeg.Duration,
                firstLeg.GoodTillDate,
                stopLossOrderType,
                stopLossOrderModifier,
                offsetTicks,
                threshold,
                null,
                stopLossOrderSpeculationType);
        }

        /// <summary>
        /// Gets the <see cref="PlaceOrderMessage"/> for the stop loss order.
        /// </summary>
        /// <param name="accountId">
        /// The account Id.
        /// </param>
        /// <param name="symbol">
        /// The symbol.
        /// </param>
        /// <param name="size">
        /// The size.
        /// </param>
        /// <param name="side">
        /// The side.
        /// </param>
        /// <param name="parked">
        /// The parked.
        /// </param>
        /// <param name="primaryPrice">
        /// The primary Price.
        /// </param>
        /// <param name="duration">
        /// The order duration.
        /// </param>
        /// <param name="goodTillDate">
        /// The expiration time.
        /// </param>
        /// <param name="orderType">
        /// The order type.
        /// </param>
        /// <param name="orderModifier">
        /// The order modifier.
        /// </param>
        /// <param name="offsetTick">
        /// The offset Tick.
        /// </param>
        /// <param name="threshold">
        /// The threshold.
        /// </param>
        /// <param name="placeOrderMetrics">
        /// The order metrics.
        /// </param>
        /// <param name="stopLossOrderSpeculationType">
        /// Speculation type of the stop loss order.
        /// </param>
        /// <returns>
        /// The <see cref="PlaceOrderMessage"/>.
        /// </returns>
        public static PlaceOrderMessage GetPlaceMessageForStopLossOrder(
            int accountId,
            string symbol,
            int size,
            OrderSide side,
            bool parked,
            ScaledPrice primaryPrice,
            OrderDuration duration,
            DateTime goodTillDate,
            OrderType orderType,
            OrderModifier orderModifier,
            int offsetTick,
            int threshold,
            OrderMetrics placeOrderMetrics,
            SpeculationType? stopLossOrderSpeculationType = null)
        {
            PlaceOrderMessage orderMessage = new PlaceOrderMessage(
                accountId,
                symbol,
                size,
                side,
                false,
                parked,
                placeOrderMetrics,
                ComponentHome<ITimeManager>.GetComponent().GetUtcTime());

            // Only Stop and StopLimit add an order body; any other orderType leaves the message
            // without one.
            if (orderType == OrderType.Stop)
            {
                orderMessage.NewStopOrder(
                    primaryPrice,
                    getValidOcoOrderDuration(accountId, symbol, Enablements.EnablementsOrderType.Stop, orderModifier, duration),
                    goodTillDate);
            }
            else if (orderType == OrderType.StopLimit)
            {
                // The limit sits offsetTick ticks beyond the stop. For example, a Sell stop at 95
                // with 2 ticks of 0.25 gives a limit of 94.50.
                ScaledPrice limitPrice = GetStopLimitPrice(symbol, offsetTick, primaryPrice, side);
                orderMessage.NewStopLimitOrder(
                    primaryPrice,
                    limitPrice,
                    getValidOcoOrderDuration(accountId, symbol, Enablements.EnablementsOrderType.StopLimit, orderModifier, duration),
                    goodTillDate);
            }

            if (orderModifier.HasTrailingPriceFlag)
            {
                // The trail offset is derived from the stop price with an Undefined peg.
                orderMessage.ApplyTRAILModifier(InstrumentUtilities.GetTrailStopOffset(symbol, side, primaryPrice.DecimalPrice), TrailingPeg.Undefined);
            }

            if (orderModifier.HasQuantityTriggeredFlag)
            {
                // The threshold is used only when the quantity-triggered flag is set; otherwise it
                // is ignored.
                orderMessage.ApplyQTSModifier(threshold);
            }

            // Assigned unconditionally, so a null argument passes through as null.
            orderMessage.SpeculationType = stopLossOrderSpeculationType;

            return orderMessage;
        }

        /// <summary>
        /// Gets the <see cref="PlaceOrderMessage"/> for the target order.
        /// </summary>
        /// <param name="accountId">
        /// The account Id.
        /// </param>
        /// <param name="symbol">
        /// The symbol.
        /// </param>
        /// <param name="size">
        /// The size.
        /// </param>
        /// <param name="side">
        /// The side.
        /// </param>
        /// <param name="parked">
        /// The parked.
        /// </param>
        /// <param name="primaryPrice">
        /// The primary price.
        /// </param>
        /// <param name="duration">
        /// The order duration.
        /// </param>
        /// <param name="goodTillDate">
        /// The expiration time.
        /// </param>
        /// <param name="orderModifier">
        /// The order modifier.
        /// </param>
        /// <param name="icebergVisibleSize">
        /// The iceberg visible size.
        /// </param>
        /// <param name="trailingPeg">
        /// The trailing Peg.
        /// </param>
        /// <param name="placeOrderMetrics">
        /// The order metrics.
        /// </param>
        /// <param name="targetOrderSpeculationType">
        /// The speculation type of the target order.
        /// </param>
        /// <returns>
        /// The <see cref="PlaceOrderMessage"/>.
        /// </returns>
        public static PlaceOrderMessage GetPlaceMessageForTargetOrder(
            int accountId,
            string symbol,
            int size,
            OrderSide side,
            bool parked,
            ScaledPrice primaryPrice,
            OrderDuration duration,
            DateTime goodTillDate,
            OrderModifier orderModifier,
            int icebergVisibleSize,
            TrailingPeg trailingPeg,
            OrderMetrics placeOrderMetrics,
            SpeculationType? targetOrderSpeculationType = null)
        {
            PlaceOrderMessage orderMessage = new PlaceOrderMessage(
                accountId,
                symbol,
                size,
                side,
                false,
                parked,
                placeOrderMetrics,
                ComponentHome<ITimeManager>.GetComponent().GetUtcTime());

            // When both flags are set, iceberg wins over trailing.
            if (orderModifier.HasIcebergOrderFlag)
            {
                // An iceberg target whose duration is neither Day nor GTC is forced to Day, and
                // goodTillDate is dropped.
                if (duration != OrderDuration.Day && duration != OrderDuration.GoodTillCancelled)
                {
                    orderMessage.NewLimitOrder(primaryPrice, OrderDuration.Day);
                }
                else
                {
                    orderMessage.NewLimitOrder(
                        primaryPrice,
                        getValidOcoOrderDuration(accountId, symbol, Enablements.EnablementsOrderType.Limit, orderModifier, duration),
                        goodTillDate);
                }

                // The visible size is capped at the order size; for example, visible 50 with size
                // 20 gives 20.
                orderMessage.ApplyICEBRGModifier(Math.Min(icebergVisibleSize, size));
            }
            else if (orderModifier.HasTrailingPriceFlag)
            {
                // A trailing target is always Day, whatever duration and goodTillDate were
                // requested.
                orderMessage.NewLimitOrder(primaryPrice, OrderDuration.Day);
                orderMessage.ApplyTRAILModifier(
                    InstrumentUtilities.GetTrailLimitOffset(symbol, side, primaryPrice.DecimalPrice, trailingPeg),
                    trailingPeg);
            }
            else
            {
                orderMessage.NewLimitOrder(
                    primaryPrice,
                    getValidOcoOrderDuration(accountId, symbol, Enablements.EnablementsOrderType.Limit, orderModifier, duration),
                    goodTillDate);
            }

            orderMessage.SpeculationType = targetOrderSpeculationType;

            return orderMessage;
        }

        /// <summary>
        /// Gets the <see cref="PlaceOrderMessage"/> for target order.
        /// </summary>
        /// <param name="firstLeg">
        /// The first leg.
        /// </param>
        /// <param name="targetOrderDistance">
        /// The target order distance.
        /// </param>
        /// <param name="targetOrderModifier">
        /// Modifier for the target order.
        /// </param>
        /// <param name="visibleSize">
        /// The modified visible size for the target order.
        /// </param>
        /// <param name="targetOrderSpeculationType">
        /// Speculation type of the target order.
        /// </param>
        /// <returns>
        /// The <see cref="PlaceOrderMessage"/>.
        /// </returns>
        public static PlaceOrderMessage GetPlaceMessageForTargetOrder(
            FirstLeg firstLeg,
            ScaledPrice targetOrderDistance,
            OrderModifier targetOrderModifier,
            int visibleSize,
            SpeculationType? targetOrderSpeculationType = null)
        {
            // The target closes the first leg, so it takes the opposite side.
            OrderSide side = firstLeg.Side == OrderSide.Buy 
                                       ? OrderSide.Sell 
                                       : OrderSide.Buy;
            
            firstLeg.DistanceTargetOrder = targetOrderDistance;
            // The visible size is stored on the leg only for iceberg targets. The message builder
            // uses it only under the iceberg flag.
            if (targetOrderModifier.HasIcebergOrderFlag)
            {
                firstLeg.VisibleSizeTargetOrder = visibleSize;    
            }

            // For example, a first leg Buy at 100 with distance 5 gives a Sell limit at 100 + 5 =
            // 105.
            ScaledPrice targetOrderOffset = getPrimaryPrice(OrderType.Limit, side, firstLeg.PrimaryPrice, targetOrderDistance);

            return GetPlaceMessageForTargetOrder(
                firstLeg.AccountId,
                firstLeg.Symbol,
                firstLeg.Size,
                side,
                true,
                targetOrderOffset,
                firstLeg.Duration,
                firstLeg.GoodTillDate,
                targetOrderModifier,
                visibleSize,
                firstLeg.TrailingPeg,
                null,
                targetOrderSpeculationType);
        }

        /// <summary>
        /// Gets the stop-limit price.
        /// </summary>
        /// <param name="symbol">
        /// Symbol name.
        /// </param>
        /// <param name="offset">
        /// The offset.
        /// </param>
        /// <param name="primaryPrice">
        /// The primary price.
        /// </param>
        /// <param name="side">
        /// The side.
        /// </param>
        /// <returns>
        /// The stop-limit price.
        /// </returns>
        public static ScaledPrice GetStopLimitPrice(string symbol, int offset, ScaledPrice primaryPrice, OrderSide side)
        {
            var instrument = ComponentHome<IInstrumentManager>.GetComponent().GetResolvedByFullNameInstrument(symbol);

            // If the instrument cannot be resolved, the offset comes from the tick count alone and
            // is not scaled by tick size.
            ScaledPrice tickOffset = ScaledPrice.CreateScaledPriceSafe(offset);
            if (instrument != null)
            {
                // The offset is the tick size times the tick count at the tick's scale; a tick of
                // 0.25 and an offset of 3 give 0.75.
                tickOffset = new ScaledPrice(instrument.MinTickSize.DecimalScale, instrument.MinTickSize.IntegerPrice * offset);
            }
            
            // A Buy stop-limit places its limit above the stop, and a Sell places it below.
            return side == OrderSide.Buy 
                                 ? primaryPrice + tickOffset 
                                 : primaryPrice - tickOffset;
        }

        /// <summary>
        /// Gets the <see cref="ModifyOrderMessage"/> that allows to modify order from the App
        /// </summary>
        /// <param name="order">
        /// Order object.
        /// </param>
        /// <param name="size">
        /// New order size.
        /// </param>
        /// <param name="modifiedVisibleSize">
        /// The modified visible size.
        /// </param>
        /// <returns>
        /// Modify order message.
        /// </returns>
        public static ModifyOrderMessage GetModifyBracketOrderMessage(IOrder order, int size, int? modifiedVisibleSize)
        {
            var orderMessage = new ModifyOrderMessage(
                OrderExtensions.GetMostRecentIdFromGateway(order),
                order.GuidFromClient,
                order.AccountId,
                ComponentHome<ITimeManager>.GetComponent().GetUtcTime(),
                OrderMetrics.Empty);

            // size is a delta on the current size; for example, 10 plus -3 gives 7. The uint casts
            // require the sizes and the fill to be non-negative.
            int modifiedSize = order.Size + size;
            orderMessage.ModifySize((uint)order.Size, (uint)modifiedSize, (uint)order.CurrentFillSize);

            // The visible size changes only for iceberg orders when a value is supplied; otherwise
            // it is left as is.
            if (order.Modifier.HasIcebergOrderFlag && modifiedVisibleSize.HasValue)
            {
                orderMessage.ModifyVisibleSize((uint)modifiedVisibleSize.Value, (uint)modifiedSize);
            }

            // The order's local state is updated from the built message while the message is being
            // built.
            order.UpdateStateModify((int)orderMessage.ModifiedSize, orderMessage.StopPrice, orderMessage.LimitPrice, orderMessage.TrailOffset, order.Comment);

            return orderMessage;
        }
        
        /// <summary>
        /// Gets the primary price.
        /// </summary>
        /// <param name="type">
        /// The order type.
        /// </param>
        /// <param name="side">
        /// The order side.
        /// </param>
        /// <param name="currentPrice">
        /// The primary price of the first leg.
        /// </param>
        /// <param name="distance">
        /// The distance for the first leg.
        /// </param>
        /// <returns>
        /// The primary price of the second leg.
        /// </returns>
        private static ScaledPrice getPrimaryPrice(OrderType type, OrderSide side, ScaledPrice currentPrice, ScaledPrice distance)
        {
            switch (type)
            {
                // A Limit leg buys below and sells above the reference price.
                case OrderType.Limit:
                    return side == OrderSide.Buy 
                                         ? currentPrice - distance 
                                         : currentPrice + distance;

                // A stop leg buys above and sells below the reference price.
                case OrderType.Stop:
                case OrderType.StopLimit:
                    return side == OrderSide.Buy 
                                         ? currentPrice + distance 
                                         : currentPrice - distance;
            }

            // Any other type yields a zero price.
            return ScaledPrice.CreateScaledPriceSafe(0);
        }

        /// <summary>
        /// Gets valid order duration for the target and stop loss orders that are a part of an One-Cancels-Other order.
        /// </summary>
        /// <param name="accountId">
        /// The account Id.
        /// </param>
        /// <param name="symbol">
        /// The symbol.
        /// </param>
        /// <param name="orderType">
        /// The order type.
        /// </param>
        /// <param name="orderModifier">
        /// The order modifier.
        /// </param>
        /// <param name="duration">
        /// The initial duration.
        /// </param>
        /// <returns>
        /// The <see cref="OrderDuration"/>.
        /// </returns>
        private static OrderDuration getValidOcoOrderDuration(
            int accountId,
            string symbol,
            Enablements.EnablementsOrderType orderType,
            OrderModifier orderModifier,
            OrderDuration duration)
        {
            switch (duration)
            {
                // GTC is returned without an enablement lookup.
                case OrderDuration.GoodTillCancelled:
                    return duration;

                case OrderDuration.DayOrSession:
                case OrderDuration.GoodTillDate:
                case OrderDuration.GoodTillTime:
                    switch (orderType)
                    {
                        // Only Limit legs are checked against the contract enablement; Stop and
                        // StopLimit keep these durations unchecked.
                        case Enablements.EnablementsOrderType.Limit:
                            var sourceEnablement = ComponentHome<IOrderEnablementProvider>.GetComponent().GetContractEnablement(accountId, symbol);
                            bool isGtdSupported = sourceEnablement.GetOrderTypeEnablements(orderType)
                                .IsSupported(OrderStateUtilities.ConvertOrderDuration(duration), OrderStateUtilities.ConvertOrderModifier(orderModifier));

                            // If the contract does not support the duration, it falls back to Day.
                            return isGtdSupported ? duration : OrderDuration.Day;

                        default:
                            return duration;
                    }
            }

            // Every other duration, including Day, becomes Day.
            return OrderDuration.Day;
        }
    }
}
