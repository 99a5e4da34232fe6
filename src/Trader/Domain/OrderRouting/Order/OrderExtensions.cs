/*
 * Derives order facts that IOrder does not expose directly: which actions are allowed, which
 * prices matter for a given order type, the latest gateway id, fill and cancel times, and whether
 * an order matches a set of all-orders filters. Each helper reads only the order's current
 * properties and returns a value without changing the order.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using GatewayOrderState = QUAREVIA.Trader.DataAccess.Gateway.GatewayOrderState;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    public static class OrderExtensions
    {
        /// <summary>
        /// Needs all three: a non-market type, a resting state in the order book, and the order
        /// being cancellable.
        /// </summary>
        public static bool CanBeConvertedToMarket(this IOrder order)
        {
            return order.Type != OrderType.Market && order.State == OrderState.InOrderBook && order.CanBeCancelled;
        }

        public static bool IsWorkingOrder(this IOrder order)
        {
            return OrderStateUtilities.OrderMatchesFilter(GatewayOrderState.NotFinal, order);
        }

        public static bool SizeCanBeModified(this IOrder order)
        {
            return order.CanBeModified && order.State != OrderState.Unknown;
        }

        /// <summary>
        /// Limit orders report their limit price, and stop or stop-limit orders their stop price;
        /// market orders and any other type give null.
        /// </summary>
        public static ScaledPrice GetPrimaryPrice(this IOrder order)
        {
            switch (order.Type)
            {
                case OrderType.Limit:
                    return order.LimitPrice;
                case OrderType.Stop:
                case OrderType.StopLimit:
                    return order.StopPrice;
                default:
                    return null;
            }
        }
        
        /// <summary>
        /// Only a stop-limit order has a second price, which is its limit price.
        /// </summary>
        public static ScaledPrice GetSecondaryPrice(this IOrder order)
        {
            return order.Type != OrderType.StopLimit ? null : order.LimitPrice;
        }

        /// <summary>
        /// Prefers the id the gateway assigned later when it is valid, else falls back to the first
        /// one.
        /// </summary>
        public static GatewayId GetMostRecentIdFromGateway(this IOrder order)
        {
            return order.NewIdFromGateway.IsValid ? order.NewIdFromGateway : order.OriginalIdFromGateway;
        }

        /// <summary>
        /// DateTime.MinValue means the order is not filled; otherwise the last gateway transaction
        /// time is used as the fill time.
        /// </summary>
        public static DateTime GetFillTime(this IOrder order)
        {
            if (order.State != OrderState.Filled)
                return DateTime.MinValue;

            return order.LastTransactionTimeFromGateway;
        }

        public static DateTime GetCancelTime(this IOrder order)
        {
            if (order.State != OrderState.Cancelled)
                return DateTime.MinValue;

            return order.LastTransactionTimeFromGateway;
        }

        /// <summary>
        /// Same NotFinal test as IsWorkingOrder.
        /// </summary>
        public static bool InWorkingState(this IOrder order)
        {
            return OrderStateUtilities.OrderMatchesFilter(QUAREVIA.Trader.DataAccess.Gateway.GatewayOrderState.NotFinal, order);
        }

        public static bool MatchFilters(this IOrder order, IEnumerable<DataAccess.Gateway.Protocol.OrderAction.AllOrdersFilter> filters)
        {
            // Only working or gateway-parked orders can match; all others fail before any filter
            // is read, and an empty filter list also gives false.
            if (!order.IsWorkingOrder() && order.State != OrderState.ParkedByGateway)
                return false;

            foreach (DataAccess.Gateway.Protocol.OrderAction.AllOrdersFilter filter in filters)
            {
                // A filter matches when account, symbol and parked flag agree and its side is All
                // or equals the order's side; the first such filter ends the search.
                if (filter.AccountID == order.AccountId &&
                    filter.Symbol == order.Symbol &&
                    filter.Parked == (order.State == OrderState.ParkedByGateway))
                {
                    if (filter.Side == AllOrderFilterSide.All ||
                        (filter.Side == AllOrderFilterSide.Buy && order.Side == OrderSide.Buy) ||
                        (filter.Side == AllOrderFilterSide.Sell && order.Side == OrderSide.Sell))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
