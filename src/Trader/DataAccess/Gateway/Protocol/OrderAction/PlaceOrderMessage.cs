using System;
using System.Globalization;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enums;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.UEName;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
    /// <summary>
    /// Represents a message to place an order.
    /// </summary>
    public sealed class PlaceOrderMessage : GatewayOrderActionMessage, IOrderMessage
    {
        #region Private fields
        private readonly GatewayPlaceOrder _placeOrderXML;
        private readonly string _symbol;
        private readonly int _size;
        private readonly DateTime _orderTime;
        private readonly OrderSide _side;
        private readonly bool _synthetic;

        private OrderType _type;
        private OrderModifier _modifier;
        private ScaledPrice _limitPrice;
        private ScaledPrice _stopPrice;
        private OrderDuration _duration;
        private DateTime _goodTillDate;

        private ScaledPrice _trailOffset;
        /// <summary>
        /// Stays Undefined unless ApplyTRAILModifier is called.
        /// </summary>
        private TrailingPeg _trailingPeg = TrailingPeg.Undefined;

        private int _triggerQty;
        private int _visibleSize;
        #endregion

        #region Public properties
        /// <summary>
        /// Order placement time.
        /// </summary>
        public DateTime OrderTime
        {
            get { return _orderTime; }
        }

        /// <summary>
        /// Order name defined by user.
        /// </summary>
        public string OrderName
        {
            // Reads and writes the XML directly, so a value set here replaces the name assigned in
            // the constructor.
            get { return _placeOrderXML.UserName; }
            set { _placeOrderXML.UserName = value; }
        }

        /// <summary>
        /// Order type: Market, Stop, Limit or StopLimit.
        /// </summary>
        public OrderType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Order modifiers through the logical Or operation.
        /// </summary>
        public OrderModifier Modifier
        {
            get { return _modifier; }
        }

        /// <summary>
        /// Order side: Buy or Sell.
        /// </summary>
        public OrderSide Side
        {
            get { return _side; }
        }

        /// <summary>
        /// Order size.
        /// </summary>
        public int Size
        {
            get { return _size; }
        }

        /// <summary>
        /// Order stop price: for orders of stop and stop-limit types defines trigger for placing order to market.
        /// </summary>
        public ScaledPrice StopPrice
        {
            get { return _stopPrice; }
        }

        /// <summary>
        /// Order limit price: for limit and stop-limit orders defines worst market price for transactions satisfying the order.
        /// </summary>
        public ScaledPrice LimitPrice
        {
            get { return _limitPrice; }
        }

        /// <summary>
        /// Order Trailing offset.
        /// </summary>
        public ScaledPrice TrailOffset
        {
            get { return _trailOffset; }
        }

        /// <summary>
        /// Order Trailing peg.
        /// </summary>
        public TrailingPeg TrailingPeg
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _trailingPeg; }
        }

        /// <summary>
        /// Order validity duration (day, GTC, GTD).
        /// </summary>
        public OrderDuration Duration
        {
            get { return _duration; }
        }

        /// <summary>
        /// Order expiration date.
        /// </summary>
        public DateTime GoodTillDate
        {
            get { return _goodTillDate; }
        }

        /// <summary>
        /// Order contract symbol.
        /// </summary>
        public string Symbol
        {
            get { return _symbol; }
        }

        /// <summary>
        /// Order's Synthetic Flag state.
        /// </summary>
        public bool Synthetic
        {
            get { return _synthetic; }
        }

        /// <summary>
        /// Whether the message is from an external manual order source (non-Trader Platform).
        /// </summary>
        public override bool ManualOrder
        {
            // Backed by the XML field; the constructor sets it to true, so callers must reset it
            // for other sources.
            get { return _placeOrderXML.ManualOrder.ToBoolean(); }
            set { _placeOrderXML.ManualOrder = value.ToGatewayBoolean(); }
        }

        /// <summary>
        /// The Speculation Type of the order.
        /// </summary>
        public SpeculationType? SpeculationType
        {
            // Null maps both ways through GatewayUtilities, so "no speculation type" round-trips
            // as null.
            get { return GatewayUtilities.ConvertSpeculationTypeFromGWFormat(_placeOrderXML.SpeculationType); }
            set { _placeOrderXML.SpeculationType = GatewayUtilities.ConvertSpeculationTypeToGWFormat(value); }
        }

        /// <summary>
        /// Order's QTS modifier value.
        /// </summary>
        public int TriggerQty
        {
            get { return _triggerQty; }
        }

        /// <summary>
        /// The amount of orderm contracts shown to the market for an iceberg order.
        /// </summary>
        public int VisibleSize
        {
            get { return _visibleSize; }
        }

        /// <summary>
        /// XML item including place order information.
        /// </summary>
        object IOrderMessage.XMLItem
        {
            get { return _placeOrderXML; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new instance of the <c>PlaceOrderMessage</c> class.
        /// </summary>
        /// <param name="accountId">Order trading account Id</param>
        /// <param name="symbol">Order contract symbol.</param>
        /// <param name="size">Order size.</param>
        /// <param name="side">Order side: buy or sell.</param>
        /// <param name="synthetic">flag indicating whether this order is synthetic.</param>
        /// <param name="parked">If <c>true</c> then order is not sent to the market until unparked manually. If <c>false</c> then it's sent immediately.</param>
        /// <param name="metrics">Order metrics.</param>
        /// <param name="orderPlacementTime">Time of order placement.</param>
        /// <param name="placeGuid">Update GUID value.</param>
        public PlaceOrderMessage(int accountId, string symbol, int size, OrderSide side, bool synthetic, bool parked, OrderMetrics metrics, DateTime orderPlacementTime, Guid placeGuid)
        {
            // Size must be positive and symbol non-null; nothing else about the symbol is checked
            // here.
            QUAREVIAUtils.VerifyArgument(size > 0, "Can't create new order with zero/negative size");
            QUAREVIAUtils.VerifyArgumentNotNull(symbol, "Can't create new order with empty symbol");

            // An empty placeGuid keeps the ActionGuid from the base class. This must run before
            // the lines below, which copy ActionGuid into OrderGuid and PlaceOrderGuid so all
            // three match.
            if (!placeGuid.Equals(Guid.Empty))
            {
                ActionGuid = placeGuid;
            }
            // For a new order the order id and the placing action id are the same GUID.
            OrderGuid = ActionGuid;
            AccountId = accountId;
            _orderTime = orderPlacementTime;
            _symbol = symbol;
            _side = side;
            _size = size;
            
            GatewayAccountId accountIdField = new GatewayAccountId {Value = accountId.ToString(CultureInfo.InvariantCulture)};
            _placeOrderXML = new GatewayPlaceOrder {
                                                       AccountId = accountIdField,
                                                       When = _orderTime.ToGatewayString(),
                                                       PlaceOrderGuid = ActionGuid.ToString(),
                                                       TradingExpression = string.Empty
                                                   };
            // Option symbols are always sent as opening positions; other instruments leave
            // OpenCloseType unset.
            if (SymbolInfo.IsOption(symbol))
            {
                _placeOrderXML.OpenCloseType = GatewayOpenCloseType.OPEN;
            }
            _placeOrderXML.Parked = parked.ToGatewayBoolean();
            // Unlike ModifyOrderMessage, the name provider is called even when metrics are empty.
            _placeOrderXML.UserName = ComponentHome<IUENameProvider>.GetComponent().GetNewOrderName(metrics);
            _synthetic = synthetic;
            _placeOrderXML.Synthetic = _synthetic.ToGatewayBoolean();
            ManualOrder = true;
            // Visible size defaults to the full size; only ApplyICEBRGModifier lowers it.
            _visibleSize = _size;
        }

        /// <summary>
        /// Creates a new instance of the <c>PlaceOrderMessage</c> class.
        /// </summary>
        /// <param name="accountId">Order trading account Id</param>
        /// <param name="symbol">Order contract symbol.</param>
        /// <param name="size">Order size.</param>
        /// <param name="side">Order side: buy or sell.</param>
        /// <param name="synthetic">flag indicating whether this order is synthetic.</param>
        /// <param name="parked">If <c>true</c> then order is not sent to the market until unparked manually. If <c>false</c> then it's sent immediately.</param>
        /// <param name="metrics">Order metrics.</param>
        /// <param name="orderPlacementTime">Time of order placement.</param>
        public PlaceOrderMessage(int accountId, string symbol, int size, OrderSide side, bool synthetic, bool parked, OrderMetrics metrics, DateTime orderPlacementTime)
            :this(accountId, symbol, size, side, synthetic, parked, metrics, orderPlacementTime, Guid.Empty)
        {
        }
        #endregion

        /// <summary>
        /// The place item is attached when the document is built, so order type and modifiers must
        /// be applied before this call.
        /// </summary>
        protected override GatewayXmlRoot CreateDoc()
        {
            OrderActionItem = _placeOrderXML;
            return base.CreateDoc();
        }

        #region Order types
        /// <summary>
        /// Configures order as market order.
        /// </summary>
        /// <param name="duration">Order expiration policy.</param>
        /// <param name="goodTillDate">Expiration date. Variable should be initialized only for two expiration policies, GTD - <c>OrderDuration.GoodTillDate</c> and GTT - <c>OrderDuration.GoodTillTime</c>.</param>
        public void NewMarketOrder(OrderDuration duration, DateTime goodTillDate)
        {
            newMarketOrder(duration, goodTillDate);
        }

        /// <summary>
        /// Configures order as limit order.
        /// </summary>
        /// <param name="limitPrice">Limit price.</param>
        /// <param name="duration">Order expiration policy, <c>OrderDuration.GoodTillTime</c> or <c>OrderDuration.GoodTillDate</c> values are not appropriate, use <c>NewLimitOrder(ScaledPrice limitPrice, OrderDuration duration, DateTime goodTillDate)</c> instead.</param>
        public void NewLimitOrder(ScaledPrice limitPrice, OrderDuration duration)
        {
            // default(DateTime) equals DateTime.MinValue, which getDurationXML reads as "no date",
            // so GTD or GTT through this overload throws.
            NewLimitOrder(limitPrice, duration, default(DateTime));
        }

        /// <summary>
        /// Configures order as limit order.
        /// </summary>
        /// <param name="limitPrice">Limit price.</param>
        /// <param name="duration">Order expiration policy.</param>
        /// <param name="goodTillDate">Expiration date. Variable should be initialized only for two expiration policies, GTD - <c>OrderDuration.GoodTillDate</c> and GTT - <c>OrderDuration.GoodTillTime</c>.</param>
        public void NewLimitOrder(ScaledPrice limitPrice, OrderDuration duration, DateTime goodTillDate)
        {
            newLimitOrder(limitPrice, duration, goodTillDate);
        }

        /// <summary>
        /// Configures order as stop order.
        /// </summary>
        /// <param name="stopPrice">Stop price.</param>
        /// <param name="duration">Order expiration policy.</param>
        /// <param name="goodTillDate">Expiration date. Variable should be initialized only for two expiration policies, GTD - <c>OrderDuration.GoodTillDate</c> and GTT - <c>OrderDuration.GoodTillTime</c>.</param>
        public void NewStopOrder(ScaledPrice stopPrice, OrderDuration duration, DateTime goodTillDate)
        {
            newStopOrder(stopPrice, duration, goodTillDate);
        }

        /// <summary>
        /// Configures order as stop-limit order.
        /// </summary>
        /// <param name="stopPrice">Stop price.</param>
        /// <param name="limitPrice">Limit price.</param>
        /// <param name="duration">Order expiration policy.</param>
        /// <param name="goodTillDate">Expiration date. Variable should be initialized only for two expiration policies, GTD - <c>OrderDuration.GoodTillDate</c> and GTT - <c>OrderDuration.GoodTillTime</c>.</param>
        public void NewStopLimitOrder(ScaledPrice stopPrice, ScaledPrice limitPrice, OrderDuration duration, DateTime goodTillDate)
        {
            newStopLimitOrder(stopPrice, limitPrice, duration, goodTillDate);
        }
        #endregion

        #region Order modifiers
        /// <summary>
        /// Makes order with All Or None modifier, which specifies that except for partial fill, the whole order should be executed.
        /// </summary>
        public void ApplyAONModifier()
        {
            // Flags are ORed into _modifier, so applying the same modifier twice has no further
            // effect.
            _modifier |= OrderModifier.AllOrNone;
        }

        /// <summary>
        /// Makes order with ICEBERG modifier, which can be set only for Limit order with Day or GTC duration, specify visible quantity of contracts.
        /// </summary>
        /// <param name="visibleSize">Number of contracts available for trading.</param>
        public void ApplyICEBRGModifier(int visibleSize)
        {
            // Needs NewLimitOrder called first with Day or GTC; any other type or duration throws.
            if (_type == OrderType.Limit && (_duration == OrderDuration.Day || _duration == OrderDuration.GoodTillCancelled))
            {
                // Covers a _type that says Limit while the XML item is not a limit order.
                GatewayLimitOrder itemOfOrder = _placeOrderXML.OrderItem as GatewayLimitOrder;
                if (itemOfOrder == null)
                {
                    throw new OrderModifierException("Cannot set the modifier before the order type is defined.");
                }
                _modifier |= OrderModifier.Iceberg;
                _visibleSize = visibleSize;
                itemOfOrder.VisibleSize = _visibleSize.ToString(CultureInfo.InvariantCulture);
                // The whole instruction array is rebuilt from _modifier, so it lists every
                // modifier applied so far, not just this one.
                _placeOrderXML.ExecutionInstructions = (GatewayExecutionInstructions[]) _modifier;
            }
            else
            {
                throw new OrderModifierException("The ICEBERG modifier could be applied only to a Day Limit or GTC Limit orders.");
            }
        }
        
        /// <summary>
        /// Makes order with QTS modifier for stop and stop limit orders.
        /// </summary>
        /// <param name="triggerQty">Quantity that specifies how many contracts the FCM has to observe before activating the order.</param>
        public void ApplyQTSModifier(int triggerQty)
        {
            // Only Stop and StopLimit accept QTS, and the matching XML item must already exist.
            if (_type == OrderType.Stop || _type == OrderType.StopLimit)
            {
                if (_placeOrderXML.OrderItem is GatewayStopOrder)
                {
                    ((GatewayStopOrder) _placeOrderXML.OrderItem).TriggerQuantity = triggerQty.ToString(CultureInfo.InvariantCulture);
                }
                else if (_placeOrderXML.OrderItem is GatewayStopLimitOrder)
                {
                    ((GatewayStopLimitOrder) _placeOrderXML.OrderItem).TriggerQuantity = triggerQty.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    throw new OrderModifierException("Cannot set the modifier before the order type is defined.");
                }
                // The flag and quantity are stored only after the XML item took the value, so a
                // throw above leaves them unchanged.
                _modifier |= OrderModifier.QuantityTriggered;
                _triggerQty = triggerQty;
                _placeOrderXML.ExecutionInstructions = (GatewayExecutionInstructions[]) _modifier;
            }
            else
            {
                throw new OrderModifierException("The QTS modifier could be applied only to a Stop or a StopLimit order only.");
            }
        }

        /// <summary>
        /// Makes order with TRAIL modifier for stop, limit and stop limit orders.
        /// </summary>
        /// <param name="trailOffset">Defines distance between order stop price and extreme price reached by market in favor of order (minimum for buys and maximum for sells).</param>
        /// <param name="trailingPeg">It is price in terms of which the trailing stop price is calculated.</param>
        public void ApplyTRAILModifier(ScaledPrice trailOffset, TrailingPeg trailingPeg)
        {
            // Limit orders also get the peg in their XML item; stop and stop-limit items carry
            // only the offset, and the peg is kept in _trailingPeg.
            if (_type == OrderType.Stop || _type == OrderType.StopLimit || _type == OrderType.Limit)
            {
                _modifier |= OrderModifier.Trailing;
                _trailOffset = trailOffset;
                _trailingPeg = trailingPeg;
                if (_placeOrderXML.OrderItem is GatewayStopOrder)
                {
                    ((GatewayStopOrder) _placeOrderXML.OrderItem).TrailOffset = ScaledPrice.GetDecimalPriceSafe(_trailOffset).ToString("########.########", CultureInfo.InvariantCulture);
                }
                else if (_placeOrderXML.OrderItem is GatewayStopLimitOrder)
                {
                    ((GatewayStopLimitOrder) _placeOrderXML.OrderItem).TrailOffset = ScaledPrice.GetDecimalPriceSafe(_trailOffset).ToString("########.########", CultureInfo.InvariantCulture);
                }
                else if (_placeOrderXML.OrderItem is GatewayLimitOrder)
                {
                    var limitOrderItem = (GatewayLimitOrder)_placeOrderXML.OrderItem;
                    limitOrderItem.TrailOffset = ScaledPrice.GetDecimalPriceSafe(_trailOffset).ToString("########.########", CultureInfo.InvariantCulture);
                    limitOrderItem.TrailLimitPeg = GatewayUtilities.ConvertTrailingPegToGWFormat(trailingPeg);
                }
                else
                {
                    throw new OrderModifierException("Cannot set the modifier before the order type is defined.");
                }
                _placeOrderXML.ExecutionInstructions = (GatewayExecutionInstructions[]) _modifier;
            }
            else
            {
                throw new OrderModifierException("The TRAIL modifier could be applied only to a Stop, a StopLimit or Limit order only.");
            }
        }
        
        /// <summary>
        /// Sets comment for the placed order.
        /// </summary>
        /// <param name="orderComment">String that would be saved as comment.</param>
        public void SetOrderComment(string orderComment)
        {
            // Stored as a user attribute on the XML, so it is sent with the order and read back by
            // GetOrderComment.
            _placeOrderXML[GatewayUserAttribute.OrderCommentAttributeName] = orderComment;
        }

        /// <summary>
        /// Retrieves comment for order.
        /// </summary>
        /// <returns>Comment for order.</returns>
        public string GetOrderComment()
        {
            return _placeOrderXML[GatewayUserAttribute.OrderCommentAttributeName];
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Maps client durations to gateway codes, for example AtTheClose to MOC and AtTheOpen to
        /// MOO. Unmapped values throw.
        /// </summary>
        private static GatewayDurationType convertDuration(OrderDuration duration)
        {
            switch (duration)
            {
                case OrderDuration.Day:
                    return GatewayDurationType.DAY;

                case OrderDuration.GoodTillCancelled:
                    return GatewayDurationType.GTC;

                case OrderDuration.GoodTillDate:
                    return GatewayDurationType.GTD;

                case OrderDuration.FillAndKill:
                    return GatewayDurationType.FAK;

                case OrderDuration.FillOrKill:
                    return GatewayDurationType.FOK;

                case OrderDuration.AtTheClose:
                    return GatewayDurationType.MOC;

                case OrderDuration.AtTheOpen:
                    return GatewayDurationType.MOO;

                case OrderDuration.GoodTillTime:
                    return GatewayDurationType.GTT;

                default:
                    throw new ArgumentException("Duration modification not supported:  " + duration);
            }
        }

        /// <summary>
        /// DateTime.MinValue stands for "no date". GTD and GTT must have a date, and every other
        /// duration must not. For example, Day with MinValue passes, but Day with any real date
        /// throws.
        /// </summary>
        private static GatewayDuration getDurationXML(OrderDuration duration, DateTime goodTillDate)
        {
            if (duration == OrderDuration.GoodTillDate || duration == OrderDuration.GoodTillTime)
            {
                if (goodTillDate == DateTime.MinValue)
                {
                    throw new ArgumentException("Invalid duration specification, GTD & GTC requires a date specified.");
                }
            }
            else if (goodTillDate != DateTime.MinValue)
            {
                throw new ArgumentException("Can only specify a good till date when the duration is GTD or GTT.");
            }
            GatewayDuration durationXml = new GatewayDuration {Type = convertDuration(duration)};

            // The till date is written only for GTD and GTT, matching the check above.
            if (duration == OrderDuration.GoodTillDate || duration == OrderDuration.GoodTillTime)
            {
                durationXml.GoodTill = goodTillDate.ToGatewayString();
            }
            return durationXml;
        }

        /// <summary>
        /// Each New*Order method builds the duration first, so a bad duration throws before any
        /// field changes. Its XML item replaces any item set earlier, so modifiers must be applied
        /// after the type is chosen.
        /// </summary>
        private void newMarketOrder(OrderDuration duration, DateTime goodTillDate)
        {
            // Check duration constraints.
            GatewayDuration durationXml = getDurationXML(duration, goodTillDate);

            // Set common fields.
            setOrderCommon(OrderType.Market, duration, goodTillDate, null, null);
            // The gateway instrument name is the symbol exactly as given to the constructor.
            _placeOrderXML.FullGatewayName = _symbol;

            // Create market order XML and fill specific fields.
            GatewayMarketOrder orderXML = new GatewayMarketOrder
            {
                Side = _side == OrderSide.Buy ? GatewayOrderSide.Buy : GatewayOrderSide.Sell,
                Size = _size.ToString(CultureInfo.InvariantCulture)
            };

            _placeOrderXML.Duration = durationXml;
            _placeOrderXML.OrderItem = orderXML;
        }

        private void newLimitOrder(ScaledPrice limitPrice, OrderDuration duration, DateTime goodTillDate)
        {
            GatewayLimitOrder orderXML = new GatewayLimitOrder();

            // Unlike the other order types, the duration is written to the XML before the price
            // check below.
            _placeOrderXML.Duration = getDurationXML(duration, goodTillDate);

            if (limitPrice == null)
            {
                throw new ArgumentException("Can't create new Limit order without limitPrice", "limitPrice");
            }

            // Set common fields.
            setOrderCommon(OrderType.Limit, duration, goodTillDate, null, limitPrice);
            _placeOrderXML.FullGatewayName = _symbol;
            
            orderXML.Side = _side == OrderSide.Buy ? GatewayOrderSide.Buy : GatewayOrderSide.Sell;
            orderXML.Size = _size.ToString(CultureInfo.InvariantCulture);
            orderXML.LimitPrice = ScaledPrice.GetDecimalPriceSafe(limitPrice).ToString("########.########", 
                                                                                       CultureInfo.InvariantCulture);

            _placeOrderXML.OrderItem = orderXML;
        }

        private void newStopOrder(ScaledPrice stopPrice, OrderDuration duration, DateTime goodTillDate)
        {
            GatewayDuration durationXML = getDurationXML(duration, goodTillDate);

            if (stopPrice == null)
            {
                throw new ArgumentException("Can't create new Stop order without stopPrice", "stopPrice");
            }

            // Set common fields.
            setOrderCommon(OrderType.Stop, duration, goodTillDate, stopPrice, null);
            _placeOrderXML.FullGatewayName = _symbol;

            GatewayStopOrder orderXML = new GatewayStopOrder
            {
                Side = _side == OrderSide.Buy ? GatewayOrderSide.Buy : GatewayOrderSide.Sell,
                Size = _size.ToString(CultureInfo.InvariantCulture),
                StopPrice = ScaledPrice.GetDecimalPriceSafe(stopPrice).ToString("########.########",
                                                                                    CultureInfo.InvariantCulture)
            };

            _placeOrderXML.Duration = durationXML;
            _placeOrderXML.OrderItem = orderXML;
        }

        private void newStopLimitOrder(ScaledPrice stopPrice,
                                       ScaledPrice limitPrice,
                                       OrderDuration duration, 
                                       DateTime goodTillDate)
        {
            GatewayDuration durationXML = getDurationXML(duration, goodTillDate);

            if (limitPrice == null)
            {
                throw new ArgumentException("Can't create new StopLimit order without limitPrice", "limitPrice");
            }
            if (stopPrice == null)
            {
                throw new ArgumentException("Can't create new StopLimit order without stopPrice", "stopPrice");
            }

            // Set common fields.
            setOrderCommon(OrderType.StopLimit, duration, goodTillDate, stopPrice, limitPrice);
            _placeOrderXML.FullGatewayName = _symbol;

            GatewayStopLimitOrder orderXML = new GatewayStopLimitOrder
                                                 {
                                                     Side = _side == OrderSide.Buy ? GatewayOrderSide.Buy : GatewayOrderSide.Sell,
                                                     Size = _size.ToString(CultureInfo.InvariantCulture),
                                                     LimitPrice = ScaledPrice.GetDecimalPriceSafe(limitPrice).ToString("########.########",
                                                                                                                          CultureInfo.InvariantCulture),
                                                     StopPrice = ScaledPrice.GetDecimalPriceSafe(stopPrice).ToString("########.########",
                                                                                                                          CultureInfo.InvariantCulture)
                                                 };

            _placeOrderXML.Duration = durationXML;
            _placeOrderXML.OrderItem = orderXML;
        }

        /// <summary>
        /// A null price leaves the stored value unchanged, so a price set by an earlier New*Order
        /// call remains visible through StopPrice or LimitPrice.
        /// </summary>
        private void setOrderCommon(OrderType type, 
                                    OrderDuration duration, 
                                    DateTime goodTillDate,
                                    ScaledPrice stopPrice,
                                    ScaledPrice limitPrice)
        {
            _type = type;
            _duration = duration;
            _goodTillDate = goodTillDate;

            if (stopPrice != null)
            {
                _stopPrice = stopPrice;
            }

            if (limitPrice != null)
            {
                _limitPrice = limitPrice;
            }
        }
        #endregion
    }
}
