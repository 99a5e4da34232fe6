/*
 * Represents one tradable instrument: its metadata, its live market state, and the listeners that
 * consume its quotes. Almost every quote-derived property returns null or Flat unless the
 * instrument is enabled for real-time quotes. Incoming data arrives through the Apply methods
 * (trade, best bid/ask, DoM, special, master-table data and updates, corrections, indicative
 * open). Each one updates the InstrumentState and then calls the matching listener delegates.
 * Adding or removing a listener through the custom event accessors recomputes the wanted
 * subscription level and sends it to the subscription manager; the response returns through
 * ProcessSubscriptionResponse and may trigger another adjustment. InstrumentState stays null until
 * a state is applied and is set back to null once the shared ContractStatus reports the contract
 * unsubscribed.
 */
namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using QUAREVIA.Framework.Domain.Data;
    using QUAREVIA.Market.Domain.Data.Basic;
    using QUAREVIA.Market.Domain.Data.Quote;
    using QUAREVIA.Trader.Core.ComponentFramework;
    using QUAREVIA.Trader.Core.Events;
    using QUAREVIA.Trader.Core.Logger;
    using QUAREVIA.Trader.Core.Utility;
    using QUAREVIA.Trader.DataAccess.DataServer.DoM;
    using QUAREVIA.Trader.DataAccess.DataServer.Price;
    using QUAREVIA.Trader.DataAccess.DataServer.Protocol;
    using QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable;
    using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;
    using QUAREVIA.Trader.DataAccess.Gateway;
    using QUAREVIA.Trader.DataAccess.SessionManager.FeatureEnablement;
    using QUAREVIA.Trader.Domain.Instruments.Data.Communication;
    using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
    using QUAREVIA.Trader.Domain.Instruments.SymbolEnablement;
    using QUAREVIA.Trader.Domain.Instruments.Subscription;
    using QUAREVIA.Trader.Domain.Instruments.TimeManager;

    /// <summary>
    /// Abstract base for concrete instrument kinds. It is its own quote receiver and its own
    /// subscription-event receiver: QuoteReceiver and SubscriptionEventsReceiver both return this.
    /// </summary>
    [DebuggerDisplay("{FullNameInGatewayFormat}, {InstrumentID}")]
    internal abstract class Instrument : IInstrumentInternal, IInstrument, IQuoteReceiver, ISubscriptionEventsReceiver
    {
        /// <summary>
        /// Minutes that must pass after a settlement time before that settlement is exposed for an
        /// instrument not enabled for real-time quotes. The comparison is strictly greater-than, so
        /// exactly 30 minutes is still hidden.
        /// </summary>
        private const int NOT_ENABLED_FOR_REALTIME_DELAY_MIN = 30;
        /// <summary>
        /// Fixed in the constructor by the symbol enablement provider. When false, nearly every
        /// quote property below returns null or Flat, and listeners other than special listeners
        /// are not called.
        /// </summary>
        private readonly bool _enabledForRealTimeQuotes;
        /// <summary>
        /// Written only by ApplyTrade, and only for real-time instruments, so these keep the
        /// new-high and new-low result of the most recent such trade.
        /// </summary>
        private bool _lastnewHigh;
        private bool _lastnewLow;
        /// <summary>
        /// Null means the legs were never requested. RequestLegs stores an empty list as a
        /// placeholder until legsRequestCompleted replaces it with the result.
        /// </summary>
        private IEnumerable<IStrategyLegInfo> _legs;
        /// <summary>
        /// Set from the commodity's client-side control flags in ApplyMasterTableData. When true,
        /// LastTradePriceChangeDirection reports Flat.
        /// </summary>
        private bool _isIndicative;
        /// <summary>
        /// Bit tested against the commodity's ClientSideControlFlags by setIsIndicative.
        /// </summary>
        private const uint INDICATIVE_MASK = 0x00000100;
        /// <summary>
        /// Previous best bid and ask seen by bestBidAskPriceChanged. ApplyBestBidAsk uses them to
        /// decide whether price-only listeners must hear about an update. Both start as null.
        /// </summary>
        private ScaledPrice _lastBestBid;
        private ScaledPrice _lastBestAsk;

        private readonly int _instrumentId;

        /// <summary>
        /// Level most recently sent to the subscription manager. ProcessSubscriptionResponse resets
        /// it to Unknown, so the next adjustment always differs from it and is sent again.
        /// </summary>
        private InstrumentSubscriptionLevel _requestedSubscriptionLevel;

        /// <summary>
        /// Null until the first ApplyInstrumentState. Later states are merged into this same
        /// object, and it returns to null when the contract is found unsubscribed.
        /// </summary>
        private InstrumentState _instrumentState;

        /// <summary>
        /// Cache for NameForSorting, computed on first read and then kept.
        /// </summary>
        private string _nameForSorting;

        /// <summary>
        /// Replaced only by ProcessMetadataChanged, and only when the new metadata is not equal to
        /// the current one.
        /// </summary>
        private InstrumentMetadata _metadata;

        /// <summary>
        /// While true, adjustSubscriptionLevels(level) returns at once, so listener changes send no
        /// subscription requests.
        /// </summary>
        private bool _inSuspendAdjustingSubscription;

        /// <summary>
        /// Read from the shared ContractStatus, so this is the level actually in effect. It can
        /// differ from _requestedSubscriptionLevel until the response arrives.
        /// </summary>
        public InstrumentSubscriptionLevel SubscriptionLevel => ContractStatus.CurrentSubscriptionLevel;

        /// <summary>
        /// Backing delegates for the custom events below. Their add accessors keep each handler at
        /// most once, and each non-null delegate contributes to the computed subscription level.
        /// </summary>
        private Action<TickArrivedEventArgs> _tickArrived;

        private Action<DoMArrivedEventArgs> _domArrived;

        /// <summary>
        /// Computed once in the constructor. DoM listeners raise the subscription level only when
        /// this is true.
        /// </summary>
        private readonly bool _isDomSubscriptionAllowed;

        /// <summary>
        /// Price-only listeners. They are called when no volume listeners exist or when the bid or
        /// ask price changed since the last update.
        /// </summary>
        private Action<BestBidAskArrivedEventArgs> _bestBidAskArrived;

        /// <summary>
        /// Volume listeners, called on every best bid/ask update for a real-time instrument.
        /// </summary>
        private Action<BestBidAskArrivedEventArgs> _bestBidAskWithVolumeArrived;

        private Action<IInstrument> _stateArrived;

        /// <summary>
        /// Special listeners receive the Special quote itself. They are not considered when the
        /// subscription level is computed, so they do not cause a subscription on their own.
        /// </summary>
        private Action<Special> _specialArrived;

        /// <summary>
        /// Created lazily by GetSnakeDataSource and reused afterwards.
        /// </summary>
        private SnakeDataSource _snakeDataSource;

        #region [ IInstrument members ]

        /// <summary>
        /// Like most properties in this region, returns null for instruments not enabled for
        /// real-time quotes, and null while no InstrumentState exists.
        /// </summary>
        public PriceVolumePair Bid => EnabledForRealtimeQuotes ? InstrumentState?.Bid : null;

        public PriceVolumePair Ask => EnabledForRealtimeQuotes ? InstrumentState?.Ask : null;

        public ScaledPrice BestBid => EnabledForRealtimeQuotes ? InstrumentState?.BestBid : null;

        public int? BestBidVolume => EnabledForRealtimeQuotes ? InstrumentState?.BestBidVolume : null;

        public DateTime? BestBidTime => EnabledForRealtimeQuotes ? InstrumentState?.BestBidTime : null;

        public ScaledPrice BestAsk => EnabledForRealtimeQuotes ? InstrumentState?.BestAsk : null;

        public int? BestAskVolume => EnabledForRealtimeQuotes ? InstrumentState?.BestAskVolume : null;

        public DateTime? BestAskTime => EnabledForRealtimeQuotes ? InstrumentState?.BestAskTime : null;

        public ScaledPrice CurrentPrice => EnabledForRealtimeQuotes ? InstrumentState?.CurrentPrice : null;

        /// <summary>
        /// Delayed instruments get the time-gated settlement instead of the last trade, so this can
        /// still return a price when real-time data is hidden.
        /// </summary>
        public ScaledPrice LastTrade =>
            EnabledForRealtimeQuotes
                ? InstrumentState?.LastTrade
                : LastAvailableSettlement;

        public ScaledPrice LastAvailableTrade =>
            EnabledForRealtimeQuotes
                ? InstrumentState?.LastAvailableTrade
                : LastAvailableSettlement;

        public ScaledPrice LastAvailableQuote => EnabledForRealtimeQuotes ? InstrumentState?.LastQuote : null;

        /// <summary>
        /// For real-time instruments, this is today's settlement or, when today has none,
        /// yesterday's. Delayed instruments use the 30-minute gates below instead.
        /// </summary>
        public ScaledPrice LastAvailableSettlement {
            get {
                if (EnabledForRealtimeQuotes)
                    return InstrumentState?.TodayBar?.Settlement ??
                           InstrumentState?.GetYesterdaySettlement();
                // Delayed case, worked through: today's settlement time is 14:00 UTC and it is now
                // 14:20, so today's settlement is not used. Yesterday's settlement time is more
                // than 30 minutes ago, so yesterday's settlement is returned. When the today gate
                // passes, the result is today's settlement even if that is null; yesterday's is
                // not consulted.
                return canUseTodaySettlementForDelayed()
                           ? InstrumentState?.TodayBar?.Settlement
                           : canUseYesterdayBarForDelayed()
                               ? InstrumentState?.GetYesterdaySettlement()
                               : null;
            }
        }

        /// <summary>
        /// Null only for a delayed instrument whose yesterday settlement time is missing or not yet
        /// more than 30 minutes old, or when there is no state.
        /// </summary>
        public ScaledPrice YesterdaySettlement =>
            !EnabledForRealtimeQuotes && !canUseYesterdayBarForDelayed()
                ? null
                : InstrumentState?.GetYesterdaySettlement();

        public int? LastTradeVolume => EnabledForRealtimeQuotes ? InstrumentState?.LastTradeVolume : null;

        public DateTime? LastTradeTime => EnabledForRealtimeQuotes ? InstrumentState?.LastTradeTime : null;

        /// <summary>
        /// False for delayed instruments and when there is no state. Otherwise it follows the
        /// state's settled flag.
        /// </summary>
        public bool IsSettled => EnabledForRealtimeQuotes && InstrumentState is { IsSettled: true };


        public PriceDirection LastTradePriceChangeDirection {
            get {
                // The indicative check comes first, so an indicative instrument reports Flat even
                // when it is real-time enabled.
                if (IsIndicative)
                    return PriceDirection.Flat;
                if (!EnabledForRealtimeQuotes || InstrumentState == null)
                    return PriceDirection.Flat;
                return InstrumentState.LastTradePriceChangeDirection;
            }
        }

        public ScaledPrice NetChangeByTrade => EnabledForRealtimeQuotes ? InstrumentState?.NetChangeByTrade : null;

        public ScaledPrice NetChangeByLastQuote => EnabledForRealtimeQuotes ? InstrumentState?.NetChange : null;

        public PriceDirection NetChangeTradeDirection {
            get {
                if (!EnabledForRealtimeQuotes || InstrumentState == null)
                    return PriceDirection.Flat;
                return InstrumentState.NetChangeTradeDirection;
            }
        }

        /// <summary>
        /// Never null: delayed instruments, or instruments without a snapshot, get an empty
        /// snapshot created for this InstrumentID.
        /// </summary>
        public DoM DomSnapshot {
            get {
                if (EnabledForRealtimeQuotes && InstrumentState?.DomSnapshot != null)
                    return InstrumentState.DomSnapshot;
                return DoMFactory.CreateEmptyDomSnapshot(InstrumentID);
            }
        }

        public ScaledPrice IndicativeOpenPrice => EnabledForRealtimeQuotes ? InstrumentState?.IndicativeOpenPrice : null;

        public int? IndicativeOpenVolume => EnabledForRealtimeQuotes ? InstrumentState?.IndicativeOpenVolume : null;

        public InstrumentDayBar TodayBar => EnabledForRealtimeQuotes ? InstrumentState?.TodayBar : null;

        /// <summary>
        /// Delayed instruments see yesterday's bar only after its settlement time is more than 30
        /// minutes old.
        /// </summary>
        public InstrumentDayBar YesterdayBar =>
            EnabledForRealtimeQuotes || canUseYesterdayBarForDelayed() ? InstrumentState?.YesterdayBar : null;

        public bool IsIndicative => _isIndicative;

        /// <summary>
        /// One ContractStatus per contract number, shared through the subscription manager. It is
        /// obtained in the constructor and reports the subscription level and subscription state
        /// actually in effect.
        /// </summary>
        public ContractStatus ContractStatus { get; private set; }

        /// <summary>
        /// Legs are retrieved through GatewayCall: NativeStrategiesLegsProcessingCommand, consequently its valude becomes avaoilable shortly after it is requested.
        /// </summary>
        public IEnumerable<IStrategyLegInfo> Legs => _legs;

        public void RequestLegs()
        {
            // Only futures request legs, and only while _legs is null. The empty-list placeholder
            // stops repeated calls from sending the command again, and Legs returns that empty
            // list until the callback replaces it.
            if (GetMetadata().InstrumentType == InstrumentType.Future && _legs == null)
            {
                var cmd = new
                    NativeStrategiesLegsProcessingCommand(FullNameInGatewayFormat, legsRequestCompleted);
                cmd.Execute();
                _legs = new List<IStrategyLegInfo>();
            }
        }

        /// <summary>
        /// Created in the constructor. It is refreshed after each state change and reset when the
        /// contract becomes unsubscribed.
        /// </summary>
        public SettlementInfo SettlementInfo { get; private set; }

        public event Action<MetadataChangedEventArgs> MetadataChanged;

        /// <summary>
        /// True from ReresolveInstrumentByFullGatewayName until processInstumentResolutionResponse
        /// runs.
        /// </summary>
        public bool ReresolveInProgress { get; private set; }


        public bool EnabledForRealtimeQuotes => _enabledForRealTimeQuotes;

        public bool EnabledForDom => _isDomSubscriptionAllowed;

        /// <summary>
        /// Resubscribes Instrument onto the same type of subscription after DS QP reconnects
        /// </summary>
        public void Resubscribe()
        {
            // When the metadata contract number and the ContractStatus contract number differ, the
            // subscription manager is told to update from the status number to the metadata
            // number. If the metadata is also expired, the contract status is expired and no
            // resubscription is sent.
            ILogger logger = ComponentHome<ILogger>.GetComponent();
            if ( _metadata.ContractNumber != ContractStatus.ContractNumber )
            {
                if ( logger.IsWarnEnabled )
                    logger.Warn(
                        "Inconsistency IMS and DS contract numbers, probably the NWayMove message was missed." );
                ComponentHome<ISubscriptionManager>.GetComponent().UpdateContractNumber( ContractStatus.ContractNumber,
                    _metadata.ContractNumber );
                // Check for expiration as well
                if ( _metadata.Expired )
                {
                    ComponentHome<ISubscriptionManager>.GetComponent().ExpireContractStatus( _metadata.ContractNumber );
                    return;
                }
            }
            logger.Debug("Resubscription for instrument " + FullNameInGatewayFormat);
            // The Resubscribe level bypasses the usual "same as requested" check in
            // adjustSubscriptionLevels, so a request is sent even when the level is unchanged.
            adjustSubscriptionLevels(InstrumentSubscriptionLevel.Resubscribe);
        }

        public void ApplyDoMBookRawData(DoMBookRawData domBook)
        {
            // Full book snapshots are ignored for delayed instruments, when no state exists yet,
            // and when the book is null or not valid.
            if (!EnabledForRealtimeQuotes || _instrumentState == null)
                return;
            if (domBook == null || !domBook.Valid)
                return;
            // The snapshot and the parsed messages are built from the same book and applied
            // together. Listeners then receive the snapshot.
            var domQuote = DoMFactory.CreateInitialDomSnapshot(this, domBook);
            var parsedMessagesQuote = DoMFactory.CreateParsedMessagesQuote(this, domBook);
            _instrumentState.ApplyInitialDom(domQuote, parsedMessagesQuote);
            invokeGenericAction(_domArrived, new DoMArrivedEventArgs(this, domQuote));
        }

        public ISubscriptionEventsReceiver SubscriptionEventsReceiver => this;

        public IQuoteReceiver QuoteReceiver => this;

        public void ApplyDomQuote(DomQuote dom)
        {
            if (!EnabledForRealtimeQuotes || _instrumentState == null)
                return;
            logQuote(dom);
            // DoM listeners are called only when the state reports that the quote was applied.
            var applied = _instrumentState.ApplyDomQuote(dom);
            if (applied)
                invokeGenericAction(_domArrived, new DoMArrivedEventArgs(this, dom));
        }

        public void ApplyBestBidAsk(BestBidAsk bestBidAsk)
        {
            logQuote(bestBidAsk);
            // The state is updated even for delayed instruments, but listeners are called only for
            // real-time ones.
            if (_instrumentState != null)
                _instrumentState.ApplyBestBidAsk(bestBidAsk);
            if (!EnabledForRealtimeQuotes)
                return;
            invokeGenericAction(_bestBidAskWithVolumeArrived, new BestBidAskArrivedEventArgs(this, bestBidAsk));
            // Short-circuit: when no volume listeners exist, the price check is skipped and
            // price-only listeners always fire. Example: with a volume listener present, an update
            // that keeps bid 100.25 and ask 100.50 but changes volumes reaches only the volume
            // listener.
            if (_bestBidAskWithVolumeArrived == null || bestBidAskPriceChanged(bestBidAsk))
                invokeGenericAction(_bestBidAskArrived, new BestBidAskArrivedEventArgs(this, bestBidAsk));
        }

        public void ApplyTrade(Trade trade)
        {
            logQuote(trade);
            var newHigh = false;
            var newLow = false;
            // Without a state, newHigh and newLow stay false. Tick listeners are still called for
            // a real-time instrument.
            if (_instrumentState != null)
                _instrumentState.ApplyTrade(trade, out newHigh, out newLow);
            if (EnabledForRealtimeQuotes)
            {
                _lastnewHigh = newHigh;
                _lastnewLow = newLow;
                invokeGenericAction(_tickArrived, new TickArrivedEventArgs(this, trade));
            }
            var logger = ComponentHome<ILogger>.GetComponent();
            // The new-high and new-low log entry is written whether or not the instrument is
            // real-time enabled.
            if ( logger.IsQuotesLoggingEnabled && ( newHigh || newLow ) )
                logger.Debug(string.Format("Instrument {0} ({1}).  NewHigh: {2}, NewLow: {3}",
                    InstrumentID, FullNameInGatewayFormat, newHigh, newLow));
        }

        public void ApplySpecial(Special special)
        {
            logQuote(special);
            // The settlement info is refreshed only when a state exists. Special listeners are
            // called in every case, including delayed instruments.
            if (_instrumentState != null)
            {
                _instrumentState.ApplySpecial(special);
                SettlementInfo.UpdateInfo(_instrumentState, "Special quote");

            }
            invokeGenericAction(_specialArrived, special);
        }

        /// <summary>
        /// Writes the quote to the log only when quote logging is enabled in the logger component.
        /// </summary>
        private void logQuote(QuoteBase quote)
        {
            var logger = ComponentHome<ILogger>.GetComponent();
            if (logger.IsQuotesLoggingEnabled)
                logger.Debug(string.Format("Instrument {0} ({1}) applied {2}.",
                    InstrumentID, FullNameInGatewayFormat, quote));
        }

        public SnakeDataSource GetSnakeDataSource()
        {
            // The data source is created on the first call and the same object is returned
            // afterwards.
            return _snakeDataSource ??= (_snakeDataSource = new SnakeDataSource(this));
        }

        public void ApplyMasterTableData(IContractData contractData)
        {
            var commonContractInfo = contractData.CommonContractInfo;
            // A contract-number mismatch is only logged. The state is still built and applied.
            if (commonContractInfo.ContractNumber != GetMetadata().ContractNumber)
            {
                var msg = string.Format("For instrument {0}, Id {1}, CNum {2} differs from ContractNumber(IMS) {3}",
                                        GetMetadata().FullNameInGatewayFormat, _instrumentId, commonContractInfo.ContractNumber,
                                        GetMetadata().ContractNumber);
                ComponentHome<ILogger>.GetComponent().Warn(msg);
            }
            // A fresh state built from metadata and contract data either becomes the state or is
            // merged into the existing one by ApplyInstrumentState.
            var state = new InstrumentState(GetMetadata(), contractData);
            ApplyInstrumentState(state);

            var mt = ComponentHome<ISubscriptionManager>.GetComponent().MasterTable;
            if ( mt == null )
                return;
            // With no master table, or a commodity index of 0, _isIndicative keeps its previous
            // value.
            if (commonContractInfo.CommodityIndex == 0)
                return;
            var commodity = mt.LookupCommodity((uint) commonContractInfo.CommodityIndex);
            if (commodity != null)
                this.setIsIndicative(commodity.CommonCommodityInfo.ClientSideControlFlags);
        }

        public void ApplyMasterTableUpdate(MTUpdateBase mtUpdate)
        {
            // Without a state the update is logged as an error and dropped. Nothing is queued for
            // later.
            if (_instrumentState != null)
            {
                var properties = _instrumentState.ApplyMTUpdate(mtUpdate);
                // Settlement info, state listeners and PropertyChanged are all skipped when the
                // update changed nothing.
                if (properties.IsSomethingChanged)
                {
                    SettlementInfo.UpdateInfo(_instrumentState, "ApplyMasterTableUpdate." + mtUpdate.GetType().Name);
                    fireStateArrivedSafe();
                    invokeGenericAction(PropertyChanged, new InstrumentPropertyChangedEventArgs(this, properties));
                }
            }
            else
            {
                var logger = ComponentHome<ILogger>.GetComponent();
                logger.Error(string.Format(
                    "Can't apply MasterTableUpdate for {0} because there is no InstrumentState. MT is {1}. Is Subscribed: {2}",
                    FullNameInGatewayFormat, mtUpdate, ContractStatus.IsSubscribed));
            }
        }

        public void ApplyCorrection(QPCorrection correction)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(correction, "correction");
            var logger = ComponentHome<ILogger>.GetComponent();
            // A correction without a quote is logged and dropped. So are corrections when no state
            // exists, and any non-insert operation type.
            if (correction.CorrectionData == null)
            {
                if (logger.IsWarnEnabled)
                    logger.Warn(string.Format("Correction without quote is received for instrument {0}", _instrumentId));
                return;
            }

            if (_instrumentState == null)
                return;
            if (!isCorrectionTypeInsert(correction.CorrectionOperationType))
                return;
            if (logger.IsQuotesLoggingEnabled)
            {
                logger.Debug(
                    string.Format(
                        "Insert correction is received for {0} id = {1}. Corrected Quote Time = {2}, Exchange Sequence Number {3}. Current Instrument State = {4}. "
                        + "Correction Quote Type = {5}, Correction Operation Type = {6}, Correction Quote = {7}, ",
                        FullNameInGatewayFormat, _instrumentId, correction.CorrectedQuoteTime,
                        correction.ExchangeSequenceNumber, _instrumentState,
                        correction.CorrectionQuoteType, correction.CorrectionOperationType, correction.CorrectionData));
            }

            // An update-at-end correction is treated as a fresh live quote: it goes through
            // ApplyTrade or ApplyBestBidAsk, with their listener calls.
            if (correction.CorrectionOperationType == CorrectionOperationType.InsertUpdateAtEnd)
            {
                if ( logger.IsDebugEnabled )
                    logger.Debug( string.Format(
                        "Insert correction for {0} id = {1} applied as last quote. CorrectedTime {2}, ExchSeqNum {3}. Correction Quote = {4}",
                        FullNameInGatewayFormat, _instrumentId, correction.CorrectedQuoteTime,
                        correction.ExchangeSequenceNumber, correction.CorrectionData ) );
                applyTradeOrBba( correction.CorrectionData );
                return;
            }

            // Other insert corrections only patch today's bar. State listeners are called only
            // when the bar reports a change.
            if(_instrumentState.TodayBar != null && _instrumentState.TodayBar.ApplyCorrection(correction.CorrectionData, correction.CorrectedQuoteTime) )
            {
                SettlementInfo.UpdateInfo( _instrumentState, "ApplyCorrection" );
                if ( logger.IsDebugEnabled )
                    logger.Debug( string.Format(
                        "Insert correction for {0} id = {1} changed day bar. CorrectedTime {2}, ExchSeqNum {3}. Correction Quote = {4}",
                        FullNameInGatewayFormat, _instrumentId, correction.CorrectedQuoteTime,
                        correction.ExchangeSequenceNumber, correction.CorrectionData ) );
                fireStateArrivedSafe();
            }
        }

        /// <summary>
        /// A quote that is neither a Trade nor a BestBidAsk is ignored.
        /// </summary>
        private void applyTradeOrBba(TradeBase quote)
        {
            var trade = quote as Trade;
            if(trade != null)
                ApplyTrade(trade);
            var bba = quote as BestBidAsk;
            if(bba != null)
                ApplyBestBidAsk(bba);
        }

        public void ApplyIndicativeOpen(IndicativeOpen indicativeOpen)
        {
            // State listeners are called after every applied indicative open, whether or not the
            // instrument is real-time enabled.
            if (_instrumentState == null)
                return;
            _instrumentState.ApplyIndicativeOpen(indicativeOpen);
            fireStateArrivedSafe();
        }

        #endregion

        #region Events

        public event Action<TickArrivedEventArgs> TickArrived
        {
            add
            {
                // RemoveAll followed by += keeps each handler at most once, so adding the same
                // handler twice leaves one entry. Every add and remove then recomputes the
                // subscription level.
                _tickArrived = Delegate.RemoveAll(_tickArrived, value) as Action<TickArrivedEventArgs>;
                _tickArrived += value;
                adjustSubscriptionLevels();
            }
            remove
            {
                _tickArrived -= value;
                adjustSubscriptionLevels();
            }
        }

        public event Action<DoMArrivedEventArgs> DoMArrived
        {
            add
            {
                _domArrived = Delegate.RemoveAll(_domArrived, value) as Action<DoMArrivedEventArgs>;
                _domArrived += value;
                adjustSubscriptionLevels();
            }
            remove
            {
                _domArrived -= value;
                adjustSubscriptionLevels();
            }
        }            
        
        public event Action<BestBidAskArrivedEventArgs> BestBidAskArrived
        {
            add
            {
                _bestBidAskArrived = Delegate.RemoveAll(_bestBidAskArrived, value) as Action<BestBidAskArrivedEventArgs>;
                _bestBidAskArrived += value;
                adjustSubscriptionLevels();
            }
            remove
            {
                _bestBidAskArrived -= value;
                adjustSubscriptionLevels();
            }
        }

        public event Action<BestBidAskArrivedEventArgs> BestBidAskWithVolumeArrived
        {
            add
            {
                _bestBidAskWithVolumeArrived = Delegate.RemoveAll(_bestBidAskWithVolumeArrived, value) as Action<BestBidAskArrivedEventArgs>;
                _bestBidAskWithVolumeArrived += value;
                adjustSubscriptionLevels();
            }
            remove
            {
                _bestBidAskWithVolumeArrived -= value;
                adjustSubscriptionLevels();
            }
        }

        public event Action<IInstrument> StateArrived
        {
            add
            {
                _stateArrived = Delegate.RemoveAll(_stateArrived, value) as Action<IInstrument>;
                _stateArrived += value;
                adjustSubscriptionLevels();
                // A new state listener is called at once with this instrument when a state already
                // exists, so it need not wait for the next update. Existing listeners are not
                // called again.
                if(InstrumentState != null)
                    value(this);
            }
            remove
            {
                _stateArrived -= value;
                adjustSubscriptionLevels();
            }
        }

        /// <summary>
        /// A plain event: its listeners do not affect the subscription level.
        /// </summary>
        public event Action<InstrumentPropertyChangedEventArgs> PropertyChanged;

        #endregion

        #region Special events

        public event Action<Special> SpecialArrived
        {
            add
            {
                _specialArrived = Delegate.RemoveAll(_specialArrived, value) as Action<Special>;
                _specialArrived += value;
                adjustSubscriptionLevels();
            }
            remove
            {
                _specialArrived -= value;
                adjustSubscriptionLevels();
            }
        }

        /// <summary>
        /// Raised with the raw response on every subscription response, before it is processed.
        /// </summary>
        public event Action<SubscriptionResponseEventArgs> SubscriptionResponseRecieved;

        /// <summary>
        /// Raised for subscription failures other than timeouts.
        /// </summary>
        public event Action<SubscriptionResponseEventArgs> SubscriptionFailed;

        #endregion

        /// <summary>
        /// Suspends subscription level adjustment until ResumeAdjusting is called.
        /// </summary>
        public void SuspendAdjusting()
        {
            // A single flag, not a counter, so one ResumeAdjusting ends every earlier
            // SuspendAdjusting.
            _inSuspendAdjustingSubscription = true;
        }

        /// <summary>
        /// Resumes subscription level adjustment; adjusts the levels at once when adjustLevels is true.
        /// </summary>
        public void ResumeAdjusting(bool adjustLevels)
        {
            // With adjustLevels false, listener changes made while suspended are not sent until
            // the next adjustment.
            _inSuspendAdjustingSubscription = false;
            if (adjustLevels)
                adjustSubscriptionLevels();
        }

        /// <summary>
        /// Picks the highest level the current listeners need. Tick, state and price-only listeners
        /// need RealTimeTicks, even for delayed instruments; volume listeners need
        /// RealTimeBestBidAskWithVolume; DoM listeners need RealTimeDOM when DoM is allowed.
        /// Examples: tick plus DoM listeners on an allowed real-time instrument give RealTimeDOM,
        /// while a delayed instrument with only DoM listeners gives Unsubscribe.
        /// </summary>
        private void adjustSubscriptionLevels()
        {
            var newLevel = InstrumentSubscriptionLevel.Unsubscribe;

            if (_tickArrived != null ||
                _stateArrived != null ||
                _bestBidAskArrived != null)
            {
                newLevel = InstrumentSubscriptionLevel.RealTimeTicks;
            }

            if (EnabledForRealtimeQuotes)
            {
                if (_bestBidAskWithVolumeArrived != null)
                {
                    newLevel = InstrumentSubscriptionLevel.RealTimeBestBidAskWithVolume;
                }

                if (_domArrived != null && _isDomSubscriptionAllowed)
                {
                    newLevel = InstrumentSubscriptionLevel.RealTimeDOM;
                }
            }

            adjustSubscriptionLevels(newLevel);
        }

        private void adjustSubscriptionLevels(InstrumentSubscriptionLevel newLevel)
        {
            // Nothing is sent while suspended, or when either the metadata or the contract status
            // is expired.
            if (_inSuspendAdjustingSubscription)
                return;

            if (GetMetadata().Expired || ContractStatus.IsExpired)
                return;

            var logger = ComponentHome<ILogger>.GetComponent();

            if (logger.IsQuotesLoggingEnabled)
                logger.Debug(String.Format("Checking subscription level for ({0}:{1}): _requestedLevel = {2}, newLevel = {3}",
                    FullNameInGatewayFormat, _instrumentId, SubscriptionLevel, newLevel));

            // Only a change from the last requested level, or an explicit Resubscribe, sends a
            // request.
            if (_requestedSubscriptionLevel != newLevel || newLevel == InstrumentSubscriptionLevel.Resubscribe)
            {
                if (logger.IsQuotesLoggingEnabled)
                    logger.Debug(String.Format("Subscribing ({0}:{1}) to new level: {2}",
                        FullNameInGatewayFormat, _instrumentId, newLevel));

                // An InstrumentID of 0 sends nothing and leaves the requested level unchanged.
                if (InstrumentID != 0)
                {
                    ComponentHome<ISubscriptionManager>.GetComponent().ProcessSubscriptionRequest(this, newLevel);
                    _requestedSubscriptionLevel = newLevel;
                }

                // When the contract currently runs at RealTimeDOM and a different level other than
                // Resubscribe has now been requested, the DoM snapshot is cleared.
                if (ContractStatus.CurrentSubscriptionLevel == InstrumentSubscriptionLevel.RealTimeDOM &&
                    ContractStatus.CurrentSubscriptionLevel != _requestedSubscriptionLevel &&
                    _requestedSubscriptionLevel != InstrumentSubscriptionLevel.Resubscribe)
                    _instrumentState.ClearDomSnapshot();
            }
        }

        /// <summary>
        /// Calls state listeners with this instrument; does nothing when there are none.
        /// </summary>
        private void fireStateArrivedSafe()
        {
            invokeGenericAction(_stateArrived, this);
        }

        /// <summary>
        /// True once a state has been applied and until an unsubscribed response clears it.
        /// </summary>
        public bool HasInstrumentState => _instrumentState != null;

        public void ProcessSubscriptionResponse(SubscriptionResponseEventArgs ea)
        {
            // Raw response listeners run before any processing.
            if (SubscriptionResponseRecieved != null)
                SubscriptionResponseRecieved(ea);

            var logger = ComponentHome<ILogger>.GetComponent();

            if (ea.Exception == null)
            {
                if (logger.IsQuotesLoggingEnabled)
                    logger.Debug(String.Format("Subscribed ({0}:{1}) to new level: {2}",
                        FullNameInGatewayFormat, _instrumentId, ea.SubscriptionLevel));

                InstrumentSubscriptionLevel oldRequest = _requestedSubscriptionLevel;

                // Resetting to Unknown means the next adjustment always sends its level, because
                // no computed level equals Unknown.
                _requestedSubscriptionLevel = InstrumentSubscriptionLevel.Unknown;

                // Re-adjusts after a Resubscribe response, or when a subscribe response arrives
                // although the last request was Unsubscribe. The new request is computed from the
                // listeners present now.
                if (ea.SubscriptionLevel == InstrumentSubscriptionLevel.Resubscribe ||
                    ea.SubscriptionLevel != InstrumentSubscriptionLevel.Unsubscribe &&
                    oldRequest == InstrumentSubscriptionLevel.Unsubscribe)
                {
                    adjustSubscriptionLevels();
                }
            }
            else
            {
                if (logger.IsErrorEnabled)
                    logger.Error(String.Format("Exception has occurred when trying to subscribe ({0}:{1}) to new level: {2}",
                                                FullNameInGatewayFormat, _instrumentId, _requestedSubscriptionLevel), ea.Exception);

                _requestedSubscriptionLevel = InstrumentSubscriptionLevel.Unknown;


                // A timeout retries by recomputing and resending the level. Any other exception
                // raises SubscriptionFailed with an exception naming DisplayName.
                if (ea.Exception is ClientRequestTimeoutException)
                {
                    adjustSubscriptionLevels();
                }
                else
                {
                    if (SubscriptionFailed != null)
                        SubscriptionFailed(
                            new SubscriptionResponseEventArgs(
                                new InstrumentSubscriptionException(DisplayName)));
                }
            }

            // Runs after both success and failure. State listeners are then called while
            // InstrumentState is null, so they must handle a missing state.
            if (!ContractStatus.IsSubscribed)
            {
                if (logger.IsDebugEnabled)
                    logger.Debug(String.Format("InstrumentState for ({0}:{1}) become null (contract unsubscribed)",
                        FullNameInGatewayFormat, _instrumentId));

                _instrumentState = null;
                SettlementInfo.Reset();
                fireStateArrivedSafe();
            }
        }
        #region IInstrumentInternal members

        /// <summary>
        /// Counts entries in each invocation list; 0 when there are no listeners. Because adds
        /// remove duplicates first, each handler counts once.
        /// </summary>
        public int TickArrivedListenersCount => getCountEventListner(_tickArrived);

        public int DoMArrivedListenersCount => getCountEventListner(_domArrived);

        public int BestBidAskArrivedListenersCount => getCountEventListner(_bestBidAskArrived);

        public int BestBidAskWithVolumeArrivedListenersCount => getCountEventListner(_bestBidAskWithVolumeArrived);

        public int SpecialArrivedListenersCount => getCountEventListner(_specialArrived);

        public int StateArrivedListenersCount => getCountEventListner(_stateArrived);

        #endregion

        public int InstrumentID => _instrumentId;

        public string FullNameInGatewayFormat => GetMetadata().FullNameInGatewayFormat;

        public string DisplayName => GetMetadata().DisplayName;

        public string Currency => GetMetadata().Currency;

        public ScaledPrice MinTickSize => GetMetadata().MinTickSize;

        public ScaledPrice TickValue => GetMetadata().TickValue;

        public string Description => GetMetadata().Description;

        public bool IsExpired => GetMetadata().Expired;

        public InstrumentType InstrumentType => GetMetadata().InstrumentType;

        /// <summary>
        /// Computed on first read and not recomputed when metadata changes later.
        /// </summary>
        public string NameForSorting => _nameForSorting ??= InstrumentUtilities.GetSymbolInGatewayFormatWithExpirationDate(this);

        /// <summary>
        /// The raw state, not gated by real-time enablement. It can be null.
        /// </summary>
        public InstrumentState InstrumentState => _instrumentState;

        public decimal PriceMultiplier
        {
            // Decimal division, worked through: a tick value of 12.50 and a tick size of 0.25 give
            // 50. A zero MinTickSize throws DivideByZeroException.
            get { return TickValue.DecimalPrice / MinTickSize.DecimalPrice; }
        }

        /// <summary>
        /// Get the value of the flag whether last quote (tick) contains a new high
        /// </summary>
        public bool IsLastQuoteContainsNewHigh
        {
            get { return _lastnewHigh; }
        }

        /// <summary>
        /// Get the value of the flag whether last quote (tick) contains a new low
        /// </summary>
        public bool IsLastQuoteContainsNewLow
        {
            get { return _lastnewLow; }
        }

        public InstrumentMetadata GetMetadata()
        {
            return _metadata;
        }

        public override int GetHashCode()
        {
            // Based only on the instrument id.
            return _instrumentId.GetHashCode();
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof (Instrument))
                .Append("InstrumentID", _instrumentId)
                .Append("FullNameInGatewayFormat", FullNameInGatewayFormat)
                .Append("DisplayName", DisplayName)
                .Append("Currency", Currency)
                .Append("MinTickSize", MinTickSize)
                .Append("TickValue", TickValue)
                .Append("Description", Description)
                .Append("InstrumentType", InstrumentType)
                .Append("InstrumentState", _instrumentState)
                .ToString();
        }

        #region Internal technical methods

        /// <summary>
        /// Calls the handler with args; a null handler is a no-op.
        /// </summary>
        private static void invokeGenericAction<TEventArgs>(Action<TEventArgs> handler, TEventArgs args)
        {
            if (handler != null)
                handler(args);
        }

        private void processInstumentResolutionResponse(QUAREVIAEventArgs eventArgs)
        {
            // The flag is cleared on every response. Only a response with an exception is acted on
            // here: it is logged and reported to MetadataChanged listeners.
            ReresolveInProgress = false;
            if (eventArgs.HasException)
            {
                var logger = ComponentHome<ILogger>.GetComponent();
                logger.Error(
                    string.Format(
                        "Instrument resolution response with exception. Instrument: {0}, Exception: {1}",
                        this, eventArgs.Exception));
                onMetadataChanged(new MetadataChangedEventArgs(_instrumentId, eventArgs.Exception));
            }
        }

        public void ProcessMetadataChanged(InstrumentMetadata updatedMetadata)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(updatedMetadata, "updatedMetadata");
            QUAREVIAUtils.Verify(_metadata != null, "_metadata can't be null here");
            // Equal metadata is ignored. No event is raised and no subscription adjustment is
            // made.
            if (_metadata.Equals(updatedMetadata))
                return;
            var logger = ComponentHome<ILogger>.GetComponent();
            // Contract-number and InvariantID changes are only logged. The ContractStatus obtained
            // in the constructor is kept.
            if (_metadata.ContractNumber != updatedMetadata.ContractNumber && logger.IsInfoEnabled)
                logger.Info(
                    string.Format(
                        "ContractNumber changed for '{0}': [OldMetadataContractNumber={1} NewMetadataContractNumber={2} DataServerContractNumber={3}]",
                        updatedMetadata.FullNameInGatewayFormat, _metadata.ContractNumber, updatedMetadata.ContractNumber,
                        ContractStatus.ContractNumber));
            if (_metadata.InvariantID != updatedMetadata.InvariantID && logger.IsInfoEnabled)
                logger.Info(
                    string.Format(
                        "InvariantID has been changed for '{0}': [OldInvariantID={1} NewInvariantID={2}]",
                        updatedMetadata.FullNameInGatewayFormat, _metadata.InvariantID, updatedMetadata.InvariantID));
            // The metadata is replaced before the adjustment, so newly expired metadata stops the
            // adjustment from sending anything.
            _metadata = updatedMetadata;
            adjustSubscriptionLevels();
            onMetadataChanged(new MetadataChangedEventArgs(_metadata));
        }

        private void onMetadataChanged(MetadataChangedEventArgs instrumentMetadataEventArgs)
        {
            // Raises MetadataChanged; does nothing when there are no listeners.
            Action<MetadataChangedEventArgs> handler = MetadataChanged;
            if (handler != null)
                handler.Invoke(instrumentMetadataEventArgs);
        }

        internal void ReresolveInstrumentByFullGatewayName()
        {
            // The flag is set before the request, so it already reads true if the response arrives
            // during the call.
            ReresolveInProgress = true;
            ComponentHome<ISubscriptionManager>.GetComponent().ProcessInstrumentResolutionRequest(FullNameInGatewayFormat,
                processInstumentResolutionResponse, SymbolNameFormat.Gateway);
        }

        internal void ApplyInstrumentState(InstrumentState state)
        {
            var logger = ComponentHome<ILogger>.GetComponent();
            if (logger.IsDebugEnabled)
                logger.Debug(string.Format("InstrumentState created, now applying to Instrument [{0}, CNum={1}, ID={2}]",
                    GetMetadata().FullNameInGatewayFormat, GetMetadata().ContractNumber, GetMetadata().InstrumentID));
            // The first state is adopted as is. Later states are merged into the existing object,
            // so references to InstrumentState that others hold stay current.
            var isFirstState = _instrumentState == null;
            if (isFirstState)
                _instrumentState = state;
            else
            {
                _instrumentState.ApplyNewState(state);
            }
            SettlementInfo.UpdateInfo(_instrumentState, "ApplyInstrumentState");
            if (logger.IsQuotesLoggingEnabled)
            {
                logger.Debug(string.Format("Instrument {0} ({1}) applied {2}.  FirstState: {3}",
                    InstrumentID, FullNameInGatewayFormat, state, isFirstState));
            }
            // State listeners run after the settlement info is updated, so they see consistent
            // settlement data.
            fireStateArrivedSafe();
        }

        protected Instrument(InstrumentMetadata metadata)
        {
            // Null metadata throws ArgumentNullException before any component is consulted.
            if (metadata == null)
                throw new ArgumentNullException("metadata");
            _metadata = metadata;
            _instrumentId = metadata.InstrumentID;
            // Real-time and DoM enablement are decided only here. DoM needs simple mode off, DoM
            // permission from the symbol enablement provider, and IsDomAllowed on the metadata.
            _enabledForRealTimeQuotes = ComponentHome<ISymbolEnablementProvider>.GetComponent().IsInstrumentEnabledForRealtimeQuotes(_metadata);
            _isDomSubscriptionAllowed = !ComponentHome<IFeatureEnablementsManager>.GetComponent().IsSimpleModeEnabled &&
                                        ComponentHome<ISymbolEnablementProvider>.GetComponent().IsInstrumentEnabledForDom(_metadata) &&
                                        metadata.IsDomAllowed;
            // Instruments that share a contract number share this ContractStatus.
            ContractStatus = ComponentHome<ISubscriptionManager>.GetComponent().GetOrCreateContractStatus(metadata.ContractNumber);
            var logger = ComponentHome<ILogger>.GetComponent();
            if (logger.IsInfoEnabled)
            {
                var message = String.Format(
                    "Created instrument [{0}, CNum={1}, ID={2}]{3}",
                    GetMetadata().FullNameInGatewayFormat, GetMetadata().ContractNumber, GetMetadata().InstrumentID,
                    _enabledForRealTimeQuotes ? "." : " is not enabled for real-time quotes.");
                logger.Info(message);
                logger.Info("Created instrument has metadata: " + GetMetadata());
            }
            // Created last, after the metadata and ContractStatus are set.
            SettlementInfo = new SettlementInfo(this);
        }

        /// <summary>
        /// Converts both sides to ScaledPrice, with a missing side kept as null. It compares them
        /// with the previous pair and then stores the new pair, so each call also updates the
        /// baseline for the next one.
        /// </summary>
        private bool bestBidAskPriceChanged(BestBidAsk bestBidAsk)
        {
            ScaledPrice bestBid = bestBidAsk.BestBid != null
                                      ? ScaledPrice.CreateScaledPriceSafeFromDouble(bestBidAsk.BestBid.Price)
                                      : null;
            ScaledPrice bestAsk = bestBidAsk.BestAsk != null
                                      ? ScaledPrice.CreateScaledPriceSafeFromDouble(bestBidAsk.BestAsk.Price)
                                      : null;
            var result = _lastBestBid != bestBid || _lastBestAsk != bestAsk;
            _lastBestBid = bestBid;
            _lastBestAsk = bestAsk;
            return result;
        }

        private void setIsIndicative(uint flags)
        {
            // Bit test, worked through: flags 0x104 AND 0x100 give 0x100, so the instrument is
            // indicative; flags 0x004 give 0, so it is not. Every call overwrites the previous
            // value.
            _isIndicative = (flags & INDICATIVE_MASK) == INDICATIVE_MASK;
            var logger  = ComponentHome<ILogger>.GetComponent();
            if(_isIndicative && logger.IsDebugEnabled)
                logger.Debug( String.Format("Instrument {0} with id {1} is indicative. UE_CntlFlags is 0x{2:X}", FullNameInGatewayFormat, InstrumentID, flags ));
        }

        /// <summary>
        /// True for the three insert operation types; ApplyCorrection drops every other type.
        /// </summary>
        private static bool isCorrectionTypeInsert(CorrectionOperationType correctionType)
        {
            return correctionType == CorrectionOperationType.InsertAtBegining ||
                   correctionType == CorrectionOperationType.InsertAtEnd ||
                   correctionType == CorrectionOperationType.InsertUpdateAtEnd;
        }

        private int getCountEventListner(Delegate dDelegate)
        {
            // Returns 0 for a null delegate, otherwise the number of entries in its invocation
            // list.
            return dDelegate?.GetInvocationList().Length ?? 0;
        }

        private bool canUseTodaySettlementForDelayed()
        {
            // Today's settlement is usable for a delayed instrument only when a state exists and
            // its settlement time passes the 30-minute gate.
            if (HasInstrumentState)
                return IsGreaterThanDelayForNotEnabledInstruments(InstrumentState?.TodayBar?.SettlementTime);

            return false;
        }

        private bool canUseYesterdayBarForDelayed()
        {
            // A missing state, bar or settlement time yields false through the null propagation.
            return IsGreaterThanDelayForNotEnabledInstruments(InstrumentState?.YesterdayBar?.SettlementTime);
        }

        private bool IsGreaterThanDelayForNotEnabledInstruments(DateTime? dateTime)
        {
            // Strictly greater than 30 minutes against the time manager's UTC clock. Example: a
            // settlement at 13:00 passes at 13:31 but not at 13:30. A null time returns false.
            return dateTime.HasValue &&
                   (ComponentHome<ITimeManager>.GetComponent().GetUtcTime() - dateTime.Value).TotalMinutes > NOT_ENABLED_FOR_REALTIME_DELAY_MIN;
        }

        private void legsRequestCompleted(List<IStrategyLegInfo> legsOutput)
        {
            // Replaces the empty placeholder set by RequestLegs with the completed result.
            _legs = legsOutput;
        }
        #endregion
    }
}
