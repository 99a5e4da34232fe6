/*
 * Turns a raw GatewayOrderStatusMessage from an ORDEREVENT into a read-only GatewayOrderStatus
 * with the client's order types, sizes, prices and times. The constructor first runs
 * GatewayUtilities.CheckOSStructure, then reads the PO element for account, symbol, duration,
 * flags and the comment attribute. It branches on the concrete order item type to fill the price
 * fields. It then converts fill totals, transaction times, the business day range, each
 * transaction and an optional compound order. Fields that do not apply to the order's type keep
 * their defaults, and the raw message is kept alongside the converted values.
 */
using System;
using System.Globalization;
using System.Linq;
using QUAREVIA.Trader.DataAccess.DataServer.Price;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    /// <summary>
    /// An order status of the gateway (OS), checked and converted to the client's types.
    /// </summary>
    public class GatewayOrderStatus
    {
        /// <summary>The order status as the gateway sent it.</summary>
        public readonly GatewayOrderStatusMessage OrderStatusMessage;

        public readonly GatewayId OrderId;
        public readonly Guid GuidFromClient;
        public readonly int AccountID;
        public readonly string Symbol;
        /// <summary>Order name given by the client (ue_name).</summary>
        public readonly string Name;
        /// <summary>User that placed the order.</summary>
        public readonly string SourceUserName;
        public readonly DateTime PlacementTime;
        public readonly OrderState State;
        public readonly OrderType Type;
        public readonly OrderSide Side;
        public readonly int Size;
        /// <summary>
        /// Set only in the limit and stop-limit branches; market and stop orders leave the
        /// ScaledPrice default.
        /// </summary>
        public readonly ScaledPrice LimitPrice;
        /// <summary>
        /// Set only in the stop and stop-limit branches.
        /// </summary>
        public readonly ScaledPrice StopPrice;
        public readonly ScaledPrice TrailOffset;
        /// <summary>
        /// Stays Undefined unless the order is a limit order whose trailpeg attribute was present;
        /// stop and stop-limit orders never set it.
        /// </summary>
        public readonly TrailingPeg TrailingPeg = TrailingPeg.Undefined;
        /// <summary>
        /// 0 for market and limit orders, and for stop types whose triggerqty is absent or empty.
        /// </summary>
        public readonly int TriggerQty;
        /// <summary>
        /// Equals Size unless a limit order carries a non-empty visible_sz.
        /// </summary>
        public readonly int VisibleSize;
        public readonly OrderDuration Duration;
        public readonly DateTime GoodTillDate;
        public readonly OrderModifier Modifier;
        public readonly bool Synthetic;
        public readonly bool Parked;
        public readonly string Comment;
        public readonly SpeculationType? SpeculationType;
        public readonly int FillSize;
        public readonly int FillCount;
        public readonly ScaledPrice AverageFillPrice;
        public readonly DateTime FirstTransactionTime;
        public readonly DateTime LastTransactionTime;
        public readonly DateTime FirstBusinessDay;
        /// <summary>Last business day of the order, DateTime.MinValue when the range is open.</summary>
        public readonly DateTime LastBusinessDay;
        public readonly GatewayTransaction[] Transactions;
        /// <summary>The compound order the order belongs to, null for a single order.</summary>
        public readonly GatewayCompoundOrder CompoundOrder;

        /// <exception cref="ArgumentException">The order status misses a required element.</exception>
        public GatewayOrderStatus(GatewayOrderStatusMessage order)
        {
            // The structure check runs before placeOrder, its order item and BusinessDayRange are
            // dereferenced below.
            GatewayUtilities.CheckOSStructure(order);
            GatewayPlaceOrder placeOrder = order.PlaceOrder;

            OrderStatusMessage = order;
            OrderId = (GatewayId)order.OrderId;
            // Guid(string) throws on null or non-GUID text, so a malformed poguid stops the whole
            // conversion.
            GuidFromClient = new Guid(placeOrder.PlaceOrderGuid);
            AccountID = GatewayUtilities.ConvertIntFromGWFormat(placeOrder.AccountId.Value);
            Symbol = placeOrder.FullGatewayName;
            Name = placeOrder.UserName;
            SourceUserName = placeOrder.Source.UserName;
            PlacementTime = GatewayUtilities.ConvertDateTimeFromGWFormat(placeOrder.When);
            State = GatewayUtilities.GetOrderStateFromOS(order);
            // Duration and GoodTillDate are filled together through out parameters, which C#
            // allows for readonly fields only inside a constructor.
            GatewayUtilities.ConvertDurationFromGWFormat(placeOrder.Duration, out Duration, out GoodTillDate);
            Modifier = (OrderModifier)placeOrder.ExecutionInstructions;
            Synthetic = placeOrder.Synthetic.ToBoolean();
            Parked = placeOrder.Parked.ToBoolean();
            // Read through GatewayPlaceOrder's indexer, so Comment is null when no user attribute
            // named "comment" exists.
            Comment = placeOrder[GatewayUserAttribute.OrderCommentAttributeName];
            SpeculationType = GatewayUtilities.ConvertSpeculationTypeFromGWFormat(placeOrder.SpeculationType);

            var item = (GatewayOrderItem)placeOrder.OrderItem;
            // Any side value other than Buy maps to Sell.
            Side = item.Side == GatewayOrderSide.Buy ? OrderSide.Buy : OrderSide.Sell;
            Size = GatewayUtilities.ConvertIntFromGWFormat(item.Size);
            // Default for every type; with sz "10" and visible_sz "3" a limit order ends with Size
            // 10 and VisibleSize 3, and without visible_sz both are 10.
            VisibleSize = Size;
            if (item is GatewayMarketOrder)
            {
                Type = OrderType.Market;
            }
            else if (item is GatewayLimitOrder)
            {
                var limitOrder = (GatewayLimitOrder)item;
                Type = OrderType.Limit;
                LimitPrice = GatewayUtilities.ConvertPriceFromGWFormat(limitOrder.LimitPrice);
                // The trail offset goes through the optional conversion, unlike the required limit
                // price above it.
                TrailOffset = GatewayUtilities.ConvertPriceFromGWFormatOptional(limitOrder.TrailOffset);
                if (limitOrder.TrailLimitPegSpecified)
                {
                    TrailingPeg = GatewayUtilities.ConvertTrailingPegFromGWFormat(limitOrder.TrailLimitPeg);
                }
                if (!string.IsNullOrEmpty(limitOrder.VisibleSize))
                {
                    VisibleSize = GatewayUtilities.ConvertIntFromGWFormat(limitOrder.VisibleSize);
                }
            }
            else if (item is GatewayStopOrder)
            {
                var stopOrder = (GatewayStopOrder)item;
                Type = OrderType.Stop;
                StopPrice = GatewayUtilities.ConvertPriceFromGWFormat(stopOrder.StopPrice);
                TrailOffset = GatewayUtilities.ConvertPriceFromGWFormatOptional(stopOrder.TrailOffset);
                // An empty or absent triggerqty gives 0 through parseOptionalInt.
                TriggerQty = parseOptionalInt(stopOrder.TriggerQuantity);
            }
            else
            {
                // The remaining case is taken to be stop-limit, the fourth element type OrderItem
                // maps; any other runtime type would make this cast throw InvalidCastException.
                var stopLimitOrder = (GatewayStopLimitOrder)item;
                Type = OrderType.StopLimit;
                StopPrice = GatewayUtilities.ConvertPriceFromGWFormat(stopLimitOrder.StopPrice);
                LimitPrice = GatewayUtilities.ConvertPriceFromGWFormat(stopLimitOrder.LimitPrice);
                TrailOffset = GatewayUtilities.ConvertPriceFromGWFormatOptional(stopLimitOrder.TrailOffset);
                TriggerQty = parseOptionalInt(stopLimitOrder.TriggerQuantity);
            }

            FillSize = GatewayUtilities.ConvertIntFromGWFormat(order.FillSize);
            FillCount = GatewayUtilities.ConvertIntFromGWFormat(order.FillsCount);
            AverageFillPrice = GatewayUtilities.ConvertPriceFromGWFormatOptional(order.AverageFillPrice);
            FirstTransactionTime = GatewayUtilities.ConvertDateTimeFromGWFormat(order.TimeFirst);
            LastTransactionTime = GatewayUtilities.ConvertDateTimeFromGWFormat(order.TimeLast);
            FirstBusinessDay = GatewayUtilities.ConvertDateTimeFromGWFormat(order.BusinessDayRange.From);
            // Till is converted with ToGatewayDateTime, unlike From and the other times.
            LastBusinessDay = order.BusinessDayRange.Till.ToGatewayDateTime();

            // A null TS list becomes an empty array, so Transactions is never null; each TS
            // becomes one GatewayTransaction in the order received.
            Transactions = order.Transactions == null
                               ? new GatewayTransaction[0]
                               : order.Transactions.Select(transaction => new GatewayTransaction(transaction)).ToArray();
            if (order.PlaceCompoundOrder != null)
            {
                CompoundOrder = new GatewayCompoundOrder(order.PlaceCompoundOrder);
            }
        }

        /// <summary>
        /// Null or empty gives 0; other text goes to int.Parse with the invariant culture, which
        /// throws FormatException for non-numeric text and OverflowException outside Int32, so "25"
        /// gives 25.
        /// </summary>
        private static int parseOptionalInt(string value)
        {
            return string.IsNullOrEmpty(value) ? 0 : int.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}
