/*
 * Represents one fill as a fixed record of side, quantity, price and identifiers, plus a live
 * price view that depends on the attached instrument and the routing settings. Each public
 * constructor funnels into the protected one, which validates arguments and derives sign, quantity
 * and sort time. The public constructors also assign a process-wide local id. Setting Instrument
 * recomputes the signed multiplier and the effective trade price. OTE, UPL and MVO then read
 * market prices from the instrument each time they are requested. GetPrice makes resized copies,
 * so a matcher can split one fill across several pairings without altering the original.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.Utility;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.Transaction;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching
{
    internal class TradeImpl : ITradeInternal
    {
        /// <summary>
        /// Shared by every instance and advanced with Interlocked.Increment, so concurrent
        /// constructions still get distinct local ids.
        /// </summary>
        private static int _localTradeIdCounter;
        /// <summary>
        /// Shared across all instances and never reset here, so each midnight-stamped historical
        /// trade gets a larger millisecond offset than the one before.
        /// </summary>
        private static double _historicalTradesFakeTimeOffset;

        private readonly DateTime _when;
        /// <summary>
        /// Equals _when except for historical trades stamped exactly at midnight, which get a small
        /// offset so they keep a distinct creation order when sorted.
        /// </summary>
        private readonly DateTime _whenForSort;
        private readonly int _longValue;
        private readonly int _shortValue;
        private readonly string _fullSymbol;
        private decimal? _tradePrice;
        private string _displayPrice;
        private readonly string _initialDisplayPrice;
        private readonly int _accountId;
        protected int _localTradeID;
        private readonly GatewayId _tradeId;
        private readonly GatewayId _transactionId;
        private readonly GatewayId _orderId;
        private readonly TradeType _tradeType;
        private decimal? _amountOfMoneySpend;
        private readonly long _quantity;
        private readonly string _uniqueIdentifier;
        /// <summary>
        /// +1 for a long fill and -1 for a short fill, because the constructor allows only one
        /// non-zero side.
        /// </summary>
        private readonly int _sign;
        private readonly string _currencySymbol;
        private readonly int _legNumber;
        private readonly string _traderFullName;
        private readonly string _exchangeContractName;
        private readonly DateTime _statementDate;
        private IInstrument _instrument;
        /// <summary>
        /// sign × quantity × instrument price multiplier. It converts a price difference into money
        /// with the right sign. It stays zero until an instrument is assigned.
        /// </summary>
        private decimal _signOnQuantityOnPriceMultiplier;
        /// <summary>
        /// Written as a side effect each time OTE, UPL or MVO looks up a market price; it is false
        /// when that lookup fell back to yesterday's settlement.
        /// </summary>
        private bool _oteCalculatedAsRequested;
        private readonly IOrderRoutingSettings _orderRoutingSettings;

        protected TradeImpl(DateTime when, string fullNameInGatewayFormat, int longValue, int shortValue, decimal tradePrice,
            int accountId, GatewayId gwTradeId, GatewayId transactionId, GatewayId orderID, TradeType tradeType, string currencySymbol,
            string displayPrice, int legNumber, string exchangeContractName, string traderFullName, DateTime statementDate,
            bool isAPS, SpeculationType? speculationType, IOrderRoutingSettings orderRoutingSettings, int localTradeId)
        {
            _accountId = accountId;
            _tradeId = gwTradeId;
            _transactionId = transactionId;
            _orderId = orderID;
            _tradeType = tradeType;
            _legNumber = legNumber;
            _exchangeContractName = exchangeContractName;
            _traderFullName = traderFullName;
            _statementDate = statementDate;
            SpeculationType = speculationType;
            IsAPS = isAPS;

            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(fullNameInGatewayFormat, "fullNameInGatewayFormat");
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(currencySymbol, "currencySymbol");
            QUAREVIAUtils.VerifyArgument(longValue >= 0, "longValue cannot be negative");
            QUAREVIAUtils.VerifyArgument(shortValue >= 0, "shortValue cannot be negative");
            // Exactly one side must be non-zero. Long 3 with short 0 passes, while 0/0 and 2/1
            // fail.
            QUAREVIAUtils.VerifyArgument((shortValue == 0 && longValue != 0) || (shortValue != 0 && longValue == 0),
                    "Either longValue or shortValue must be zero, but not both");
            QUAREVIAUtils.VerifyArgumentNotNull(orderRoutingSettings, "orderRoutingSettings");

            _localTradeID = localTradeId;

            _when = when;
            _whenForSort = when;
            // Example: two historical trades both dated at 00:00:00.000 end up at +1 ms and +2 ms,
            // in the order they were built.
            if (tradeType == TradeType.Historical)
            {
                if (_whenForSort.TimeOfDay.TotalMilliseconds == 0)
                {
                    _whenForSort = _whenForSort.AddMilliseconds(_historicalTradesFakeTimeOffset += 1);
                }
            }

            // Symbol and currency are upper-cased with the invariant culture so that comparisons
            // do not depend on case or locale.
            _fullSymbol = fullNameInGatewayFormat.ToUpper(CultureInfo.InvariantCulture);
            _currencySymbol = currencySymbol.ToUpper(CultureInfo.InvariantCulture);
            _initialDisplayPrice = displayPrice;
            _longValue = longValue;
            _shortValue = shortValue;
            InitialTradePrice = tradePrice;
            // Joins this object's hash code with the upper-cased symbol.
            _uniqueIdentifier = GetHashCode() + _fullSymbol;
            // Only one side is non-zero, so the sum is simply the trade's size.
            _quantity = _longValue + _shortValue;
            _sign = _longValue > 0 ? 1 : -1;
            _orderRoutingSettings = orderRoutingSettings;

            // Runs last because it needs the settings and InitialTradePrice set above. _tradePrice
            // starts as null, so a non-null first price always fills _displayPrice. A null first
            // price leaves _displayPrice null.
            updateTradePrice();
        }

        /// <summary>
        /// Fills leg number 1, an empty contract name and an empty trader name, and draws a fresh
        /// local id.
        /// </summary>
        public TradeImpl(DateTime when, string fullNameInGatewayFormat, int longValue, int shortValue, decimal tradePrice,
            int accountId, GatewayId gwTradeId, GatewayId transactionId, GatewayId orderID, TradeType tradeType, string currencySymbol,
            string displayPrice, DateTime statementDate, bool isAPS, SpeculationType? speculationType,
            IOrderRoutingSettings orderRoutingSettings)
            : this(
                when, fullNameInGatewayFormat, longValue, shortValue, tradePrice, accountId, gwTradeId, transactionId, orderID,
                tradeType, currencySymbol, displayPrice,
                1, string.Empty, string.Empty,
                statementDate, isAPS, speculationType,
                orderRoutingSettings, Interlocked.Increment(ref _localTradeIdCounter))
        {
        }

        /// <summary>
        /// Copies every field from the TradeData record and draws a fresh local id rather than
        /// reusing any id it carries.
        /// </summary>
        public TradeImpl(TradeData tradeData, IOrderRoutingSettings orderRoutingSettings)
            : this(
                tradeData.When, tradeData.FullSymbol, tradeData.LongValue, tradeData.ShortValue, tradeData.TradePrice, tradeData.AccountID, tradeData.TradeID, tradeData.TransactionID, tradeData.OrderID, tradeData.TradeType,
                tradeData.CurrencySymbol, tradeData.DisplayPrice, tradeData.LegNumber, tradeData.ExchangeContractName, tradeData.TraderFullName,
                tradeData.StatementDate, tradeData.IsAPS, tradeData.SpeculationType,
                orderRoutingSettings, Interlocked.Increment(ref _localTradeIdCounter)
                )
        {
        }

        public IInstrument Instrument
        {
            [DebuggerStepThrough]
            get
            {
                return _instrument;
            }
            // Assigning an instrument can change the effective trade price when yesterday's
            // settlement is in use, so the price and display price are refreshed on every set.
            set
            {
                _instrument = value;
                if (_instrument != null)
                {
                    // Example: a short of 3 with a price multiplier of 50 gives -1 × 3 × 50 =
                    // -150.
                    _signOnQuantityOnPriceMultiplier = _sign * _quantity * _instrument.PriceMultiplier;
                }
                updateTradePrice();
            }
        }

        public string InitialDisplayPrice
        {
            get
            {
                return _initialDisplayPrice;
            }
        }

        public decimal? AmountOfMoneySpend
        {
            [DebuggerStepThrough]
            get
            {
                return _amountOfMoneySpend;
            }
        }

        public string CurrencySymbol
        {
            [DebuggerStepThrough]
            get
            {
                return _currencySymbol;
            }
        }

        /// <summary>
        /// Yields null unless the instrument's metadata allows OTE. It then uses the same
        /// calculation as UPL and reads the settings' calculation type on every call.
        /// </summary>
        public decimal? OTE
        {
            get
            {
                return !CanHaveOte
                    ? null
                    : getOTEUPL(OrderRoutingSettings.OteCalculationType);
            }
        }

        /// <summary>
        /// Same value as OTE, gated by the metadata's UPL flag instead.
        /// </summary>
        public decimal? UPL
        {
            get
            {
                return !CanHaveUpl
                    ? null
                    : getOTEUPL(OrderRoutingSettings.OteCalculationType);
            }
        }

        public decimal? MVO
        {
            get
            {
                // CanHaveMvo checks for a null instrument first, so the CurrentPrice reads after
                // it only run when an instrument is attached.
                if (!CanHaveMvo || _instrument.CurrentPrice == null || _instrument.CurrentPrice.DecimalPrice == DecimalUtilities.NullValue)
                {
                    return null;
                }

                // Market value is the chosen market price times the signed multiplier. Example:
                // 105 × (-150) = -15750 for the short described at the Instrument setter.
                var price = getCalculationInstrumentPrice(OrderRoutingSettings.OteCalculationType);
                return price == null || price.DecimalPrice == DecimalUtilities.NullValue
                    ? null
                    : (decimal?)price.DecimalPrice*_signOnQuantityOnPriceMultiplier;
            }
        }

        /// <summary>
        /// All three capability flags require an instrument with metadata and return false
        /// otherwise.
        /// </summary>
        public bool CanHaveOte
        {
            get
            {
                return _instrument != null && _instrument.GetMetadata() != null && _instrument.GetMetadata().CanHaveOte;
            }
        }

        public bool CanHaveMvo
        {
            get
            {
                return _instrument != null && _instrument.GetMetadata() != null && _instrument.GetMetadata().CanHaveMvo;
            }
        }

        public bool CanHaveUpl
        {
            get
            {
                return _instrument != null && _instrument.GetMetadata() != null && _instrument.GetMetadata().CanHaveUpl;
            }
        }

        /// <summary>
        /// Reflects only the most recent OTE, UPL or MVO read, so read one of those first.
        /// </summary>
        public bool IsOTECalculatedAsRequested
        {
            [DebuggerStepThrough]
            get
            {
                return _oteCalculatedAsRequested;
            }
        }

        public DateTime StatementDate
        {
            get
            {
                return _statementDate;
            }
        }

        public bool IsAPS
        {
            get;
            private set;
        }

        public long Quantity
        {
            [DebuggerStepThrough]
            get
            {
                return _quantity;
            }
        }

        public int LegNumber
        {
            [DebuggerStepThrough]
            get
            {
                return _legNumber;
            }
        }

        public string ExchangeContractName
        {
            [DebuggerStepThrough]
            get
            {
                return _exchangeContractName;
            }
        }

        public string TraderFullName
        {
            [DebuggerStepThrough]
            get
            {
                return _traderFullName;
            }
        }

        public string UniqueIdentifier
        {
            [DebuggerStepThrough]
            get
            {
                return _uniqueIdentifier;
            }
        }

        public int AccountId
        {
            [DebuggerStepThrough]
            get
            {
                return _accountId;
            }
        }

        public decimal InitialTradePrice
        {
            get;
            private set;
        }

        public string FullSymbol
        {
            [DebuggerStepThrough]
            get
            {
                return _fullSymbol;
            }
        }

        public int ShortValue
        {
            [DebuggerStepThrough]
            get
            {
                return _shortValue;
            }
        }

        public int LongValue
        {
            [DebuggerStepThrough]
            get
            {
                return _longValue;
            }
        }

        public int LocalTradeId
        {
            [DebuggerStepThrough]
            get
            {
                return _localTradeID;
            }
        }

        public GatewayId TradeId
        {
            [DebuggerStepThrough]
            get
            {
                return _tradeId;
            }
        }

        public GatewayId TransactionId
        {
            [DebuggerStepThrough]
            get
            {
                return _transactionId;
            }
        }

        public GatewayId OrderId
        {
            [DebuggerStepThrough]
            get
            {
                return _orderId;
            }
        }

        public TradeType TradeType
        {
            [DebuggerStepThrough]
            get
            {
                return _tradeType;
            }
        }

        public DateTime When
        {
            [DebuggerStepThrough]
            get
            {
                return _when;
            }
        }

        /// <summary>
        /// Used by TradeByWhenSort; it can differ from When for historical trades.
        /// </summary>
        public DateTime WhenForSort
        {
            [DebuggerStepThrough]
            get
            {
                return _whenForSort;
            }
        }

        /// <summary>
        /// Set by updateTradePrice and may be null, unlike InitialDisplayPrice, which holds the
        /// value passed to the constructor.
        /// </summary>
        public string DisplayPrice
        {
            [DebuggerStepThrough]
            get
            {
                return _displayPrice;
            }
        }

        /// <summary>
        /// The effective price used for OTE, UPL and money spent. It is null when yesterday's
        /// settlement is required but not yet available.
        /// </summary>
        public decimal? TradePrice
        {
            [DebuggerStepThrough]
            get
            {
                return _tradePrice;
            }
        }

        /// <summary>
        /// Order speculation type for the trade
        /// </summary>
        public SpeculationType? SpeculationType { get; }

        protected IOrderRoutingSettings OrderRoutingSettings
        {
            [DebuggerStepThrough]
            get
            {
                return _orderRoutingSettings;
            }
        }
        
        /// <summary>
        /// Builds a new trade with the given long and short sizes but the same time, ids, settings
        /// and InitialTradePrice, then attaches the current instrument. The matcher uses it to cut
        /// a fill into matched and leftover pieces. The copy gets its own local id, and the current
        /// display price becomes its initial one.
        /// </summary>
        public virtual ITradeInternal GetPrice(int longValue, int shortValue)
        {
            return new TradeImpl(
                When, _fullSymbol, longValue, shortValue, InitialTradePrice, _accountId, _tradeId, _transactionId, _orderId, _tradeType,
                CurrencySymbol, _displayPrice, _statementDate, IsAPS, SpeculationType, OrderRoutingSettings)
            {
                Instrument = _instrument
            };
        }

        /// <summary>
        /// Re-reads the effective trade price; call it after the instrument's state or yesterday
        /// bar changes.
        /// </summary>
        public void Update()
        {
            updateTradePrice();
        }

        #region Private Methods

        /// <summary>
        /// Uses (market − trade price) × signed multiplier. Example: long 2, multiplier 10, bought
        /// at 100, market 105 gives (105 − 100) × 20 = 100. The same move for a short gives -100.
        /// </summary>
        private decimal? getOTEUPL(CalculationType oteCalculationType)
        {
            var instrumentPrice = getCalculationInstrumentPrice(oteCalculationType);
            return instrumentPrice == null || instrumentPrice.DecimalPrice == DecimalUtilities.NullValue || !_tradePrice.HasValue
                ? null
                : (instrumentPrice.DecimalPrice - _tradePrice)*_signOnQuantityOnPriceMultiplier;
        }

        private ScaledPrice getCalculationInstrumentPrice(CalculationType oteCalculationType)
        {
            // Counts the position as short when the short side is larger, which picks the best ask
            // instead of the best bid below.
            return GetCalculationInstrumentPrice(_instrument, oteCalculationType, isShortPosition: _shortValue > _longValue, oteCalculatedAsRequested: out _oteCalculatedAsRequested);
        }

        private void updateTradePrice()
        {
            var oldTradePrice = _tradePrice;
            _tradePrice = getTradePrice();

            // The display price is reformatted only when the price actually changes. A later
            // change back to an equal value keeps the earlier text.
            if (oldTradePrice != _tradePrice)
            {
                if (_instrument == null)
                {
                    // With no instrument to format the price, the caller-supplied text is used.
                    // The exception is yesterday-settlement mode for a non-Today trade, where that
                    // text does not match the effective price.
                    _displayPrice = _orderRoutingSettings.UseYesterdaySettlementPrice && TradeType != TradeType.Today ? null : _initialDisplayPrice;
                }
                else
                {
                    // With an instrument, the text is regenerated from the effective price using
                    // the instrument's own display format.
                    _displayPrice = _tradePrice.HasValue
                        ? Instruments.Utility.DisplayUtilities.ToDisplayPrice(_instrument.FullNameInGatewayFormat, ScaledPrice.CreateScaledPriceSafe(_tradePrice.Value))
                        : null;
                }
            }

            // Recomputed on every call, even when the price did not change. It is null whenever
            // the price is null. Example: 2 × 100 = 200, without the price multiplier.
            _amountOfMoneySpend = _tradePrice*_quantity;
        }

        private decimal? getTradePrice()
        {
            // Today trades, or any trade when the setting is off, use their own fill price.
            if (!_orderRoutingSettings.UseYesterdaySettlementPrice || TradeType == TradeType.Today)
            {
                return InitialTradePrice;
            }

            // Other trades are priced at yesterday's settlement, which needs an instrument with
            // loaded state. Until then the price is null.
            if (_instrument == null || !_instrument.HasInstrumentState)
            {
                return null;
            }

            // Prefers the settlement and falls back to the last price. A missing yesterday bar or
            // missing price gives null.
            var price = _instrument.YesterdayBar?.GetSettlementOrLast();
            return price != null ? (decimal?) price.DecimalPrice : null;
        }
        #endregion

        /// <summary>
        /// Chooses the market price for OTE, UPL and MVO. LastTrade mode uses the last trade;
        /// otherwise a long is valued at the best bid and a short at the best ask. When that price
        /// is missing, yesterday's settlement is returned and the out flag is false. A null
        /// instrument gives null and false.
        /// </summary>
        public static ScaledPrice GetCalculationInstrumentPrice(IInstrument instrument, CalculationType oteCalculationType, bool isShortPosition, out bool oteCalculatedAsRequested)
        {
            if (instrument == null)
            {
                oteCalculatedAsRequested = false;
                return null;
            }
            
            var instrumentPrice = oteCalculationType == CalculationType.LastTrade
                ? instrument.LastTrade
                : isShortPosition ? instrument.BestAsk : instrument.BestBid;
            
            oteCalculatedAsRequested = instrumentPrice != null;
            return instrumentPrice ?? instrument.YesterdaySettlement;
        }

        /// <summary>
        /// Turns one transaction leg into a Today trade. Buy sets the long side and Sell the short
        /// side to the leg size. The order id is empty and isAPS is false.
        /// </summary>
        public static ITrade CreateFromTransactionLeg(ITransactionLeg transactionLeg, GatewayId transactionId, int accountId, IOrderRoutingSettings orderRoutingSettings)
        {
            var side = transactionLeg.Side;
            var longValue = side == OrderSide.Buy ? transactionLeg.Size : 0;
            var shortValue = side == OrderSide.Sell ? transactionLeg.Size : 0;
            return new TradeImpl(
                transactionLeg.When, transactionLeg.FullSymbol, longValue, shortValue, transactionLeg.DecimalPrice, accountId, transactionLeg.TradeId, transactionId, GatewayId.Empty, TradeType.Today, transactionLeg.Currency, transactionLeg.DisplayPrice,
                transactionLeg.StatementDate, false, transactionLeg.SpeculationType, orderRoutingSettings);
        }
    }
}
