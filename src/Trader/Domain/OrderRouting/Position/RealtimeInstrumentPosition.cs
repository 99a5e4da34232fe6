/*
 * Tracks live valuation for one instrument position: RealtimeInstrumentPositionImpl wraps an
 * IInstrumentPositionInternal and owns one RealtimeData feed plus two RealtimePositionInfo
 * calculators that share it, one driven by the account's order routing settings and one by local
 * settings. Position and metadata changes arrive from the position and go out as PositionChanged
 * plus the owner's position callback; quote changes flow from RealtimeData through each
 * calculator, which marks its cached OTE, MVO and UPL stale and then triggers RealtimeDataChanged
 * plus the owner's instrument callback. Values are computed lazily on the next property read, and
 * Release must be called to detach every subscription.
 */
using System;
using System.Diagnostics;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.InstrumentPosition;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;

namespace QUAREVIA.Trader.Domain.OrderRouting.Position
{
    internal sealed class RealtimeInstrumentPositionImpl : IRealtimeInstrumentPosition, IIdentityProvider<string>
    {
        /// <summary>
        /// Owner callbacks passed to the constructor; Release sets them to null so no owner
        /// callback runs once release has begun.
        /// </summary>
        private Action<IRealtimeInstrumentPosition> _positionChangeHandler;
        private Action<IRealtimeInstrumentPosition> _instrumentChangeHandler;

        private readonly RealtimeData _realtimeData;
        private readonly IInstrumentPositionInternal _instrumentPosition;

        private readonly string _id;
        /// <summary>
        /// Calculated with the account's settings, while _localRealtimePositionInfo uses the local
        /// ones; both read the same _realtimeData.
        /// </summary>
        private readonly RealtimePositionInfo _gatewayRealtimePositionInfo;
        private readonly RealtimePositionInfo _localRealtimePositionInfo;

        public RealtimeInstrumentPositionImpl(IInstrumentPositionInternal instrumentPosition,
                          IOrderRoutingSettings localOrderRoutingSettings,
                          IOrderRoutingSettings accountOrderRoutingSettings,
                          Action<IRealtimeInstrumentPosition> positionChangeHandler,
                          Action<IRealtimeInstrumentPosition> instrumentChangeHandler)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(instrumentPosition, "instrumentPosition");
            QUAREVIAUtils.VerifyArgumentNotNull(localOrderRoutingSettings, "localOrderRoutingSettings");
            QUAREVIAUtils.VerifyArgumentNotNull(accountOrderRoutingSettings, "accountOrderRoutingSettings");
            QUAREVIAUtils.VerifyArgumentNotNull(positionChangeHandler, "positionChangeHandler");
            QUAREVIAUtils.VerifyArgumentNotNull(instrumentChangeHandler, "instrumentChangeHandler");

            // The hash code of this wrapper is appended so that ids of separate wrappers over the
            // same position normally differ.
            _id = instrumentPosition.UniqueIdentifier + '#' + GetHashCode();
            _realtimeData = new RealtimeData();

            _instrumentPosition = instrumentPosition;
            _positionChangeHandler = positionChangeHandler;
            _instrumentChangeHandler = instrumentChangeHandler;

            // The CanHave flags come from metadata at once; quotes are attached only when the
            // position has trades and an instrument, so a position without trades subscribes to no
            // price feed.
            _realtimeData.UpdateMetadata(_instrumentPosition.Instrument);
            if (_instrumentPosition.HasTrades && _instrumentPosition.Instrument != null)
                _realtimeData.AssignInstrument(_instrumentPosition.Instrument);

            _instrumentPosition.InstrumentMetadataChanged += processMetadataChanged;
            _instrumentPosition.NetPositionChanged += processNetPositionChanged;

            // The calculators are built after AssignInstrument, so the events it may fire above
            // have no listeners yet; each calculator subscribes itself in its constructor.
            _gatewayRealtimePositionInfo = new RealtimePositionInfo(_realtimeData, accountOrderRoutingSettings,
                                                                    instrumentPosition, onRealtimeDataChanged);

            _localRealtimePositionInfo = new RealtimePositionInfo(_realtimeData, localOrderRoutingSettings,
                                                                  instrumentPosition, onRealtimeDataChanged);
        }

        public event Action<IRealtimeInstrumentPosition> PositionChanged;

        public event Action<IRealtimeInstrumentPosition> RealtimeDataChanged;

        public event Action<IRealtimeInstrumentPosition> Released;

        #region IRealtimeInstrumentPosition - Members

        public string UniqueIdentifier
        {
            [DebuggerStepThrough]
            get
            { return _id; }
        }

        public IInstrumentPosition Position
        {
            [DebuggerStepThrough]
            get
            { return _instrumentPosition; }
        }

        public RealtimePositionInfo GatewayRealtimeInfo
        {
            [DebuggerStepThrough]
            get 
            { return _gatewayRealtimePositionInfo; }
        }

        public RealtimePositionInfo LocalRealtimeInfo
        {
            [DebuggerStepThrough]
            get 
            { return _localRealtimePositionInfo; }
        }

        public bool CanHaveOte
        {
            [DebuggerStepThrough]
            get { return _realtimeData.CanHaveOte; }
        }

        public bool CanHaveMvo
        {
            [DebuggerStepThrough]
            get { return _realtimeData.CanHaveMvo; }
        }

        public bool CanHaveUpl
        {
            [DebuggerStepThrough]
            get { return _realtimeData.CanHaveUpl; }
        }

        /// <summary>
        /// These sort keys are snapshots filled by RefreshFieldsForDelayedSorting, not live values,
        /// so sorting sees stable numbers between refreshes.
        /// </summary>
        public decimal? OteOrUplForSort { get; private set; }

        public decimal? UplForSort { get; private set; }

        public decimal? MvoForSort { get; private set; }

        public void RefreshFieldsForDelayedSorting()
        {
            // The rate converts from the position's currency to the account's base currency for
            // the account's FCM, so positions in different currencies sort on one scale; a null
            // value stays null after multiplication.
            var currencyFactor = AccountManagerHome.GetComponent().CurrencyRates.GetCurrencyRate(Position.Account.FcmId, Position.Currency, Position.Account.BaseCurrencySymbol);

            var oteOrUpl = this.GetOteOrUpl();
            OteOrUplForSort = oteOrUpl * currencyFactor;
            // UPL and MVO come from the local calculator; for example, a local UPL of 200 with a
            // rate of 1.1 sorts as 220.
            UplForSort = _localRealtimePositionInfo.UPL * currencyFactor;
            MvoForSort = _localRealtimePositionInfo.MVO * currencyFactor;
        }

        public void Release()
        {
            _positionChangeHandler = null;
            _instrumentChangeHandler = null;

            _instrumentPosition.InstrumentMetadataChanged -= processMetadataChanged;
            _instrumentPosition.NetPositionChanged -= processNetPositionChanged;

            _gatewayRealtimePositionInfo.Release();
            _localRealtimePositionInfo.Release();
            _realtimeData.Release();

            // Released fires last, after every subscription has been removed.
            var handler = Released;
            if (handler != null)
                handler(this);
        }
        #endregion

        /// <summary>
        /// Metadata is reread from the position's own Instrument, while quotes are attached to the
        /// instrument passed with the event, and only when the position has trades.
        /// </summary>
        private void processMetadataChanged(IInstrument instrument)
        {
            _realtimeData.UpdateMetadata(_instrumentPosition.Instrument);
            if (_instrumentPosition.HasTrades)
                _realtimeData.AssignInstrument(instrument);
            onPositionChanged();
        }

        /// <summary>
        /// A position that gains trades starts receiving quotes here; one without trades keeps
        /// whatever instrument is already attached.
        /// </summary>
        private void processNetPositionChanged(IInstrumentPosition position)
        {
            if(position.HasTrades)
                _realtimeData.AssignInstrument(position.Instrument);
            onPositionChanged();
        }

        /// <summary>
        /// The public event fires first, then the owner's instrument callback; after Release the
        /// callback is null and skipped.
        /// </summary>
        private void onRealtimeDataChanged()
        {
            var handler = RealtimeDataChanged;
            if (handler != null)
                handler(this);

            if(_instrumentChangeHandler != null)
                _instrumentChangeHandler(this);
        }

        private void onPositionChanged()
        {
            var handler = PositionChanged;
            if (handler != null)
                handler(this);

            if(_positionChangeHandler != null)
                _positionChangeHandler(this);
        }
    }

    /// <summary>
    /// Calculates OTE, MVO and UPL for one position under one set of order routing settings,
    /// caching the results until a quote, position or settings change marks them stale.
    /// </summary>
    public sealed class RealtimePositionInfo
    {
        private readonly RealtimeData _realtimeData;
        private readonly IOrderRoutingSettings _orderRoutingSettings;
        private readonly IInstrumentPositionInternal _instrumentPosition;
        private readonly Action _realtimeDataChangedHandler;

        private decimal? _ote;
        private decimal? _mvo;
        private decimal? _upl;
        private InstrumentError _instrumentError;
        /// <summary>
        /// False means the cached values must be recomputed on the next read; onRealtimeDataChanged
        /// clears it.
        /// </summary>
        private bool _isUpdated;

        internal RealtimePositionInfo(RealtimeData realtimeData,
                                      IOrderRoutingSettings orderRoutingSettings,
                                      IInstrumentPositionInternal instrumentPosition,
                                      Action realtimeDataChangedHandler)
        {
            _realtimeData = realtimeData;
            _orderRoutingSettings = orderRoutingSettings;
            _instrumentPosition = instrumentPosition;
            _realtimeDataChangedHandler = realtimeDataChangedHandler;

            // Both settings events share one handler, which resubscribes to the needed quote feeds
            // and marks the values stale.
            subscribeToRealtimeData();
            _orderRoutingSettings.OteCalculationTypeChanged += processOteCalculationTypeChanged;
            _orderRoutingSettings.UseYesterdaySettlementPriceChanged += processOteCalculationTypeChanged;
            _instrumentPosition.NetPositionChanged += processNetPositionChanged;
        }

        public IOrderRoutingSettings OrderRoutingSettings
        {
            [DebuggerStepThrough]
            get
            { return _orderRoutingSettings; }
        }

        /// <summary>
        /// Every value getter calls update first, so results reflect the latest state without
        /// recomputing on each quote.
        /// </summary>
        public InstrumentError InstrumentError
        {
            get
            {
                update();
                return _instrumentError;
            }
        }

        public decimal? OTE
        {
            get
            {
                update();
                return _ote;
            }
        }

        public decimal? MVO
        {
            get
            {
                update();
                return _mvo;
            }
        }

        public decimal? UPL
        {
            get
            {
                update();
                return _upl;
            }
        }

        /// <summary>
        /// Set as a side effect of update, so it is current only after one of the other getters has
        /// been read.
        /// </summary>
        public decimal? YesterdayOTE { get; private set; }

        public void Release()
        {
            _orderRoutingSettings.OteCalculationTypeChanged -= processOteCalculationTypeChanged;
            _orderRoutingSettings.UseYesterdaySettlementPriceChanged -= processOteCalculationTypeChanged;
            _instrumentPosition.NetPositionChanged -= processNetPositionChanged;
            _realtimeData.LastTradeChanged -= processLastTradeChnaged;
            _realtimeData.BbaChanged -= processBbaChanged;
        }

        private void update()
        {
            if(_isUpdated)
                return;

            _ote = null;
            _mvo = null;
            _upl = null;
            YesterdayOTE = null;
            _instrumentError = InstrumentError.NoError;

            var instrument = _instrumentPosition.Instrument;
            // Without an instrument or with resolution incomplete, the method returns before
            // setting _isUpdated, so each later read retries; all values stay null.
            if (instrument == null || !_instrumentPosition.ResolutionComplete)
            {
                _instrumentError = InstrumentError.MetadataIsNotAvailable;
                return;
            }

            // Zero here is only a non-null marker; null means yesterday's settlement is required
            // but missing, which later leaves OTE, MVO and UPL null through null arithmetic.
            decimal? yesterdaySettlementPrice = 0;
            decimal? atTheMarketPrice = 0;

            if (_orderRoutingSettings.UseYesterdaySettlementPrice &&
                instrument.YesterdaySettlement == null)
            {
                // The missing-settlement error is reported only for positions with trades.
                if (_instrumentPosition.HasTrades)
                    _instrumentError |= InstrumentError.YesterdaySettlementIsNotAvailable;

                yesterdaySettlementPrice = null;
                atTheMarketPrice = null;
            }
            
            // Marked as updated before the open-position branch, so a missing price below is
            // cached together with its error until the next change.
            _isUpdated = true;
            // A closed position values to zero, with YesterdayOTE defaulting to 0 when the
            // position has none.
            if(!_instrumentPosition.PositionOpen)
            {
                _ote = 0;
                _mvo = 0;
                _upl = 0;
                YesterdayOTE = _instrumentPosition.YesterdayOTE ?? 0;
            }
            else
            {
                bool isCalculatedAsExpected;
                var price = getPriceByType(_orderRoutingSettings.OteCalculationType, out isCalculatedAsExpected);
                if (price == null || price.DecimalPrice.IsNull())
                {
                    _instrumentError |= InstrumentError.PriceIsNotAvailable;
                    return;
                }

                bool isMvoCalculatedAsExpected;
                ScaledPrice priceForMvoCalculation;
                // When MVO and OTE use the same calculation type, the OTE price is reused instead
                // of being looked up again.
                if (_orderRoutingSettings.MvoCalculationType == _orderRoutingSettings.OteCalculationType)
                    priceForMvoCalculation = price;
                else
                {
                    priceForMvoCalculation = getPriceByType(_orderRoutingSettings.MvoCalculationType, out isMvoCalculatedAsExpected);
                    if (priceForMvoCalculation == null || priceForMvoCalculation.DecimalPrice.IsNull())
                    {
                        _instrumentError |= InstrumentError.PriceIsNotAvailable;
                        return;
                    }
                }
                

                // A price not obtained as the OTE calculation type asked adds the
                // OteCalculatedByYesterdaySettlement flag; the values are still computed.
                if (!isCalculatedAsExpected)
                    _instrumentError |= InstrumentError.OteCalculatedByYesterdaySettlement;

                if (!instrument.EnabledForRealtimeQuotes)
                    _instrumentError |= InstrumentError.DataIsDelayed;

                // YesterdayOTE is exposed only when the settings use yesterday's settlement price.
                YesterdayOTE = _orderRoutingSettings.UseYesterdaySettlementPrice ? _instrumentPosition.YesterdayOTE : null;

                // Example: a net position of 3 with multiplier 50 gives 150; at price 100 the
                // position values at 15000.
                decimal pricedPositionSize = (decimal) _instrumentPosition.NetPosition*instrument.PriceMultiplier;
                if (yesterdaySettlementPrice != null)
                {
                    yesterdaySettlementPrice = price.DecimalPrice*pricedPositionSize;
                    atTheMarketPrice = priceForMvoCalculation.DecimalPrice * pricedPositionSize;
                }

                var metadata = instrument.GetMetadata();

                // Unmatched trade money comes from AmountOfMoneyOnUnmatchedTrades under
                // yesterday's-settlement settings and from TrueAmountOfMoneyOnUnmatchedTrades
                // otherwise.
                decimal? amountOfMoneyOnUnmatchedOrders = (_orderRoutingSettings.UseYesterdaySettlementPrice
                                                               ? _instrumentPosition.AmountOfMoneyOnUnmatchedTrades
                                                               : _instrumentPosition.TrueAmountOfMoneyOnUnmatchedTrades);
                // An instrument gets either OTE or MVO with UPL, never both; with neither
                // capability all three stay null. Example: a value of 15000 minus 14000 unmatched
                // gives OTE 1000, or for an MVO instrument MVO 15000 and UPL 1000.
                if(metadata.CanHaveOte)
                    _ote = (yesterdaySettlementPrice - amountOfMoneyOnUnmatchedOrders);
                else if (metadata.CanHaveMvo)
                {
                    _mvo = atTheMarketPrice;
                    _upl = (atTheMarketPrice - amountOfMoneyOnUnmatchedOrders);
                }
            }
        }

        private ScaledPrice getPriceByType(CalculationType calculationType, out bool isCalculatedAsExpected)
        {
            // The third argument tells the lookup whether total short value exceeds total long
            // value.
            return TradeImpl.GetCalculationInstrumentPrice(_instrumentPosition.Instrument, 
                                                           calculationType, 
                                                           _instrumentPosition.TotalShortValue > _instrumentPosition.TotalLongValue,
                                                           out isCalculatedAsExpected);
        }

        private void processLastTradeChnaged(RealtimeData realtimeData)
        {
            onRealtimeDataChanged();
        }

        private void processBbaChanged(RealtimeData realtimeData)
        {
            onRealtimeDataChanged();
        }

        private void processOteCalculationTypeChanged()
        {
            subscribeToRealtimeData();
            onRealtimeDataChanged();
        }

        private void processNetPositionChanged(IInstrumentPosition obj)
        {
            onRealtimeDataChanged();
        }

        /// <summary>
        /// Clears the cache before notifying, so a listener that reads OTE, MVO or UPL in the
        /// callback gets recomputed values.
        /// </summary>
        private void onRealtimeDataChanged()
        {
            _isUpdated = false;
            _realtimeDataChangedHandler();
        }

        private void subscribeToRealtimeData()
        {
            // Removing both handlers first keeps resubscription from adding duplicates; afterwards
            // only the feeds read by the current OTE or MVO calculation type are attached, so
            // other quote changes do not mark the values stale.
            _realtimeData.LastTradeChanged -= processLastTradeChnaged;
            _realtimeData.BbaChanged -= processBbaChanged;
            if (_orderRoutingSettings.OteCalculationType == CalculationType.BestBidAsk ||
               _orderRoutingSettings.MvoCalculationType == CalculationType.BestBidAsk)
            {
                _realtimeData.BbaChanged += processBbaChanged;
            }
            if (_orderRoutingSettings.OteCalculationType == CalculationType.LastTrade ||
                _orderRoutingSettings.MvoCalculationType == CalculationType.LastTrade)
            {
                _realtimeData.LastTradeChanged += processLastTradeChnaged;
            }
        }
    }
}
