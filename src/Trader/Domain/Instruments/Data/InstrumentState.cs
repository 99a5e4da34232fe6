/*
 * Keeps the live market state of one instrument: best bid and ask, last trade, three daily bars,
 * the BATE status, indicative open data and a depth-of-market processor. One constructor builds an
 * empty state. The other converts the server's initial contract data, using the metadata's price
 * scale and tick size. Later ticks, best-bid/ask quotes, master-table updates and DOM quotes are
 * applied through the Apply methods. Most of them finish by recalculating CurrentPrice from
 * settlement, today's last, the last trade or yesterday's settlement. Master-table updates are
 * applied under a lock and report which properties changed, so callers can react to only those
 * changes.
 */
using System;
using QUAREVIA.Framework.Domain.Data;
using System.Diagnostics;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Market.Domain.Data.Basic;
using QUAREVIA.Market.Domain.Data.Quote;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Performance;
using static QUAREVIA.Trader.Core.Performance.Counters;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using QUAREVIA.Trader.Domain.Instruments.TimeManager;
using QUAREVIA.Trader.Domain.Instruments.Utility;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
	/// <summary>
	/// Represents current state of an instrument
	/// </summary>
	[DebuggerDisplay("{InstrumentId}")]
	public sealed class InstrumentState
	{
		/// <summary>
		/// Used to move a minute-of-day that lies after the current line time back by one day.
		/// </summary>
		private const int MINUTES_IN_DAY = 1440;

		#region Class data

		/// <summary>
		/// Counts trades in ApplyTrade while enabled; shared by all instances.
		/// </summary>
		private static readonly CounterWrapper _performanceCounterTrades = ServerTimeDelayBase.Get();
		/// <summary>
		/// Adds each trade's delay, in whole milliseconds, between its timestamp and receipt.
		/// </summary>
		private static readonly CounterWrapper _performanceCounterTradeDelay = ServerTimeDelay.Get();

		/// <summary>
		/// Only ApplyMTUpdate takes this lock; the other Apply methods change state without it.
		/// </summary>
		private readonly object _syncRoot = new object();

		/// <summary>
		/// Used to round every incoming price; never zero, because a zero minimum tick from
		/// metadata becomes 1.
		/// </summary>
		private readonly decimal _tickSize;
		private InstrumentDayBar _todayBar;
		private InstrumentDayBar _yesterdayBar;
		private InstrumentDayBar _dayBeforeYesterdayBar;
		/// <summary>
		/// Holds the last price type, settlement flag and tick direction; LastQuote, IsSettled and
		/// CurrentPrice all read it.
		/// </summary>
		private BATE _bate;

		private ScaledPrice _indicativeOpenPrice;
		private int _indicativeOpenVolume;
		/// <summary>
		/// Gates IndicativeOpenPrice and IndicativeOpenVolume; a trade clears it.
		/// </summary>
		private bool _indicativeOpenIsValid;

		/// <summary>
		/// Replaced entirely by ClearDomSnapshot, which drops any accumulated book.
		/// </summary>
		private DomProcessor _domProcessor;

		#endregion

		#region Ctors & dtors

		/// <summary>
		/// Creates new bare instrument state. It will wait for availability of initial market data and dom for using
		/// </summary>
		/// <param name="instrumentId">Instrument id</param>
		internal InstrumentState(int instrumentId)
		{
			// Both sides start with the price GetDoublePriceSafe returns for null and zero volume;
			// all times stay null until data arrives.
			Ask = new PriceVolumePair(ScaledPrice.GetDoublePriceSafe(null), 0);
			Bid = new PriceVolumePair(ScaledPrice.GetDoublePriceSafe(null), 0);
			BestAskTime = BestBidTime = LastTradeTime = null;
			LastTradeVolume = null;
			InstrumentId = instrumentId;
			_todayBar = new InstrumentDayBar(instrumentId);
			_yesterdayBar = new InstrumentDayBar(instrumentId);
			_dayBeforeYesterdayBar = new InstrumentDayBar(instrumentId);
			_domProcessor = new DomProcessor(instrumentId);
			_tickSize = 1m;
		}

		/// <summary>
		/// Creates new instrument state from the initial data which consists of instrument metadata and contract data given by the server.
		/// </summary>
		/// <param name="metadata">Instrument metadata</param>
		/// <param name="contractData">given by the server using the SymbolDetailsRequest</param>
		internal InstrumentState(InstrumentMetadata metadata, IContractData contractData)
		{
			// Only contractData is verified; metadata is dereferenced directly below.
			QUAREVIAUtils.VerifyArgumentNotNull(contractData, "contractData");

			LastTradeTime = null;
			LastTradeVolume = null;

			InstrumentId = metadata.InstrumentID;
			var sourcePriceScale = metadata.PriceScaleInMetadataFormat;
			var canBeNegative = metadata.PriceCanBeNegative;
			_tickSize = metadata.MinTickSize.DecimalPrice;
			// A zero tick size would break the rounding done in every price conversion, so it
			// falls back to 1.
			_tickSize = _tickSize == decimal.Zero ? 1m : _tickSize;

			// Raw server prices are converted with the metadata scale, the sign flag, the tick
			// size and the contract's 32-bit price flag; the same inputs are used for every price
			// and bar below.
			var lastBidScaled = DataServerPriceUtility.ConvertToScaledPrice(contractData.LastBid, canBeNegative, sourcePriceScale, _tickSize, contractData.Is32BitPrices);
			var lastAskScaled = DataServerPriceUtility.ConvertToScaledPrice(contractData.LastAsk, canBeNegative, sourcePriceScale, _tickSize, contractData.Is32BitPrices);
			Ask = new PriceVolumePair(ScaledPrice.GetDoublePriceSafe(lastAskScaled), (uint)contractData.LastAskVolume);
			Bid = new PriceVolumePair(ScaledPrice.GetDoublePriceSafe(lastBidScaled), (uint)contractData.LastBidVolume);

			var lastTrade = DataServerPriceUtility.ConvertToScaledPrice(contractData.LastTrade, canBeNegative, sourcePriceScale, _tickSize, contractData.Is32BitPrices);

			// Sets LastTradeTime to null first; initializeBatTimeForOptions may then overwrite it
			// with the option trade time, so this order matters.
			updateLastTrade(lastTrade, contractData.LastTradeOrSettlementVolume, null);

			_bate = contractData.Bate;
			_todayBar = new InstrumentDayBar(contractData.TodaySession, canBeNegative, sourcePriceScale, _tickSize, InstrumentId, contractData.Is32BitPrices);
			_yesterdayBar = new InstrumentDayBar(contractData.YesterdaySession, canBeNegative, sourcePriceScale, _tickSize, InstrumentId, contractData.Is32BitPrices);
			_dayBeforeYesterdayBar = new InstrumentDayBar(contractData.DayBeforeYesterdaySession, canBeNegative, sourcePriceScale, _tickSize, InstrumentId, contractData.Is32BitPrices);
			// Runs before recalculateCurrentPrice because it only sets times, while the
			// recalculation needs _bate and the bars already in place.
			initializeBatTimeForOptions(contractData.OptionBatTime);
			_domProcessor = new DomProcessor(metadata.InstrumentID);
			_indicativeOpenIsValid = contractData.IndicativeOpenIsValid;
			_indicativeOpenPrice = DataServerPriceUtility.ConvertToScaledPrice(contractData.IndicativeOpenPrice, canBeNegative, sourcePriceScale, _tickSize, contractData.Is32BitPrices);
			_indicativeOpenVolume = contractData.IndicativeOpenVolume;
			// Called last, because it reads IsSettled from _bate and the settlement and last
			// prices of the bars built above.
			recalculateCurrentPrice();
		}

		/// <summary>
		/// Turns option bid/ask/trade minute-of-day times into UTC timestamps; a null argument
		/// leaves all times as they are.
		/// </summary>
		private void initializeBatTimeForOptions(OptionBatTime optionBatTime)
		{
			if(optionBatTime == null) { return; }

			int replyBidAskMinutes = optionBatTime.ReplyBidAskTime();
			// Invalid minutes become null here, so the side they route to gets a null time.
			int? adjustedReplyBidAskMinutes = isValidMinutes(replyBidAskMinutes) ? replyBidAskMinutes : (int?)null;
			var replyEarlyBidAskMinutes = optionBatTime.ReplyEarlyBidAskTime();
			var adjustedReplyEarlyBidAskMinutes = isValidMinutes(replyEarlyBidAskMinutes) ? replyEarlyBidAskMinutes : (int?)null;
          	int? replyBidMinutes = null;
			int? replyAskMinutes = null;
			// The flag decides which side the main reply time belongs to. For Both, the recent
			// flag picks the side: when true, ask gets the main time and bid the early time; when
			// false, the reverse. Any other flag value leaves both sides null.
			switch(optionBatTime.ReplyBidAskFlag())
			{
				case OptionBatTime.BidAskType.Ask:
					replyAskMinutes = adjustedReplyBidAskMinutes;
					break;
				case OptionBatTime.BidAskType.Bid:
					replyBidMinutes = adjustedReplyBidAskMinutes;
					break;
				case OptionBatTime.BidAskType.Both:
					bool isReplyBidAskTimeRecent = optionBatTime.ReplyRecentAskFlag();
					replyAskMinutes = isReplyBidAskTimeRecent ? adjustedReplyBidAskMinutes : adjustedReplyEarlyBidAskMinutes;
					replyBidMinutes = !isReplyBidAskTimeRecent ? adjustedReplyBidAskMinutes : adjustedReplyEarlyBidAskMinutes;
					break;
			}
			// Both times are assigned even when null, replacing any earlier value.
			BestAskTime = fromLineTimeMinutesToUtc(replyAskMinutes);
			BestBidTime = fromLineTimeMinutesToUtc(replyBidMinutes);
			LastTradeTime = fromLineTimeMinutesToUtc(optionBatTime.ReplyTradeTime());
		}

		/// <summary>
		/// See "Time value representation" specification in Protocol Appendices for explanation of minute representation.
		/// </summary>
		private bool isValidMinutes(int minutes)
		{
			// Zero and 2047 are treated as "no time" in the protocol's minute encoding.
			return minutes != 0 && minutes != 2047;
		}

		/// <summary>
		/// Builds a UTC time from a minute-of-day in line time, assuming the most recent such
		/// moment. Example: line time is 09:30 (570 minutes). A value of 540 gives today 09:00,
		/// while 600 is later than now, becomes 600-1440 = -840, and gives yesterday 10:00.
		/// </summary>
		private DateTime? fromLineTimeMinutesToUtc(int? minutes)
		{
			if(minutes == null || !(isValidMinutes(minutes.Value)))
			{
				return null;
			}
			// The current UTC time from the time manager is converted to line time, so "today"
			// means the line-time date.
			var lineTime = TimeUtility.GetLineTime(ComponentHome<ITimeManager>.GetComponent().GetUtcTime());
			var lineTimeAbsolutelyOffset = lineTime.TimeOfDay.TotalMinutes;
			try
			{
				var currentLineTimeDate = lineTime.Date;
				var offsetSinceCurrentMidnight = (double?)minutes <= lineTimeAbsolutelyOffset ? minutes.Value : minutes.Value - MINUTES_IN_DAY;
				return TimeUtility.GetUTC(currentLineTimeDate.AddMinutes(offsetSinceCurrentMidnight));
			}
			catch(ArgumentException)
			{
				// GetUTC or AddMinutes may reject the computed time; the failure is logged and
				// null is returned instead of throwing.
				ComponentHome<ILogger>.GetComponent().Warn(string.Format("ArgumentException occured during option bat time conversion. Most probable reason is LT timeshift. InstrumentId: ${0}", InstrumentId));
			}
			return null;
		}

		#endregion

		#region Instrument properties, dealers

		/// <summary>
		/// Returns the BATE state of this instrument.
		/// </summary>
		internal BATE Bate
		{
			get { return _bate; }
		}

		/// <summary>
		/// Returns current open price for this instrument.
		/// </summary>
		public ScaledPrice Open
		{
			get { return _todayBar.Open; }
		}

		/// <summary>
		/// Returns current high price for this instrument.
		/// </summary>
		public ScaledPrice High
		{
			get { return _todayBar.High; }
		}

		/// <summary>
		/// Returns current low price for this instrument.
		/// </summary>
		public ScaledPrice Low
		{
			get { return _todayBar.Low; }
		}

		/// <summary>
		/// Returns price direction (up, down, or flat) calculated by NetChange property
		/// </summary>
		/// <see cref="QuoteDataKind"/>
		/// <see cref="NetChange"/>
		/// <seealso cref="DataServerPriceUtility"/>
		public PriceDirection NetChangeDirection
		{
			// Based on NetChange, i.e. the last quote chosen by BATE against the previous
			// settlement.
			get { return calculatePriceDirection(NetChange); }
		}

		/// <summary>
		/// Returns price direction (up, down, or flat) calculated by NetChangeByTrade property
		/// </summary>
		/// <see cref="QuoteDataKind"/>
		/// <see cref="NetChangeByTrade"/>
		/// <seealso cref="DataServerPriceUtility"/>
		public PriceDirection NetChangeTradeDirection
		{
			// Based on NetChangeByTrade, which always uses the last trade price.
			get { return calculatePriceDirection(NetChangeByTrade); }
		}

		internal int InstrumentId { get; private set; }

		public InstrumentDayBar TodayBar
		{
			[DebuggerStepThrough]
			get { return _todayBar; }
		}

		public InstrumentDayBar YesterdayBar
		{
			[DebuggerStepThrough]
			get { return _yesterdayBar; }
		}

		/// <summary>
		/// Sets the day bars.
		/// </summary>
		/// <param name="todayDayBarData">Today's day bar data.</param>
		/// <param name="yesterdayDayBar">Yesterday's day bar.</param>
		internal void SetDayBars(InstrumentDayBar todayDayBarData, InstrumentDayBar yesterdayDayBar)
		{
			_todayBar = todayDayBarData;
			_yesterdayBar = yesterdayDayBar;
			// Both bars are replaced first, because CurrentPrice can come from either of them.
			recalculateCurrentPrice();
		}

		/// <summary>
		/// Gets the snapshot of the depth of market.
		/// </summary>
		public DoM DomSnapshot
		{
			get { return _domProcessor.Snapshot; }
		}

		/// <summary>
		/// Returns last trade price.
		/// </summary>
		public ScaledPrice LastTrade { get; private set; }

		/// <summary>
		/// The best ask (offer) price.
		/// </summary>
		internal PriceVolumePair Ask { get; private set; }

		/// <summary>
		/// The best bid price.
		/// </summary>
		internal PriceVolumePair Bid { get; private set; }

		internal ScaledPrice LastAvailableTrade
		{
			// Falls back to the previous sessions' settlement-or-last when no trade has been seen.
			get { return LastTrade != null ? LastTrade: GetYesterdaySettlement(); }
		}

		/// <summary>
		/// Returns previous session settlement price.
		/// </summary>
		public ScaledPrice GetYesterdaySettlement()
		{
			ScaledPrice yesterdaySettlement = null;
			if(_yesterdayBar != null)
			{
				yesterdaySettlement = _yesterdayBar.GetSettlementOrLast();
				if (yesterdaySettlement == null && _dayBeforeYesterdayBar != null)
				{
					return _dayBeforeYesterdayBar.GetSettlementOrLast();
				}
			}
			return yesterdaySettlement;
		}

		/// <summary>
		/// Returns the last quote price for this instrument.
		/// </summary>
		public ScaledPrice LastQuote
		{
			// Picks the price matching the last update type recorded in BATE; a settlement type
			// maps to LastTrade, and unknown types give null.
			get
			{
				switch(_bate.LastPriceType)
				{
					case LastPriceType.Ask:
						return BestAsk;
					case LastPriceType.Bid:
						return BestBid;
					case LastPriceType.Trade:
					case LastPriceType.Settlement:
						return LastTrade;
					default:
						return null;
				}
			}
		}

		/// <summary>
		/// The best bid price.
		/// </summary>
		internal ScaledPrice BestBid
		{
			// Converts the stored double price back to a tick-rounded ScaledPrice on every read.
			get { return this.Bid == null ? null : DataServerPriceUtility.ConvertToScaledPrice(this.Bid.Price, _tickSize); }
		}

		/// <summary>
		/// The best bid volume.
		/// </summary>
		internal int? BestBidVolume
		{
			// Volume is reported only when the price converts to a non-null value.
			get { return this.Bid == null || BestBid == null ? null : (int?)this.Bid.Volume; }
		}

		/// <summary>
		/// The best ask (offer) price.
		/// </summary>
		internal ScaledPrice BestAsk
		{
			get { return Ask == null ? null : DataServerPriceUtility.ConvertToScaledPrice(Ask.Price, _tickSize); }
		}

		/// <summary>
		/// The best ask (offer) volume
		/// </summary>
		internal int? BestAskVolume
		{
			get { return Ask == null || BestAsk == null ? null :(int?)Ask.Volume; }
		}

		internal PriceDirection LastTradePriceChangeDirection
		{
			get { return _bate.PriceDirection; }
		}

		internal bool IsSettled
		{
			get { return _bate.IsSettlement; }
		}

		#endregion

		#region Non public instrument properties

		/// <summary>
		/// Written only by recalculateCurrentPrice.
		/// </summary>
		internal ScaledPrice CurrentPrice
		{
			get; 
			private set;
		}

		internal ScaledPrice NetChangeByTrade
		{
			// Unlike GetYesterdaySettlement, the settlement here comes only from yesterday's bar,
			// with no day-before fallback.
			get { return calculateNetChange(LastTrade); }
		}

		internal ScaledPrice NetChange
		{
			get { return calculateNetChange(LastQuote); }
		}

		public int? LastTradeVolume { get; private set; }

		internal DateTime? LastTradeTime { get; private set; }

		internal DateTime? BestBidTime { get; private set; }

		internal DateTime? BestAskTime { get; private set; }

		public ScaledPrice IndicativeOpenPrice
		{
			get { return _indicativeOpenIsValid ? _indicativeOpenPrice : null; }
		}

		/// <summary>
		/// Returns the stored price even when the indicative open is flagged invalid.
		/// </summary>
		public ScaledPrice IndicativeOpenPriceAsIs
		{
			get { return _indicativeOpenPrice; }
		}

		public int? IndicativeOpenVolume
		{
			get { return _indicativeOpenIsValid ? (int?)_indicativeOpenVolume : null; }
		}

		#endregion

		#region Markeroperations

		/// <summary>
		/// Update state from Master Table update.
		/// </summary>
		internal InstrumentProperties ApplyMTUpdate(MTUpdateBase mtUpdate)
		{
			var logger = ComponentHome<ILogger>.GetComponent();
			if(mtUpdate == null)
			{
				logger.Warn("Master Table Update come. MTUpdate is null");
				return new InstrumentProperties();
			}
			if(logger.IsQuotesLoggingEnabled)
			{
				logger.Debug("Master Table Update come. MTUpdate: " + mtUpdate);
			}
			InstrumentProperties instrumentProperties;
			// The update and the optional CurrentPrice recalculation run under the same lock, so
			// readers of CurrentPrice never see a half-applied master-table update.
			lock(_syncRoot)
			{
				var updateType = mtUpdate.GetType();
				if(updateType == typeof(SessionMTData))
				{
					instrumentProperties = applyMTUpdate((SessionMTData)mtUpdate);
				}
				else if(updateType == typeof(ContractMTData))
				{
					instrumentProperties = applyMTUpdate((ContractMTData)mtUpdate);
				}
				else if(updateType == typeof(ClearData))
				{
					instrumentProperties = applyMTUpdate((ClearData)mtUpdate);
				}
				else
				{
					throw new ArgumentException("Unknown master table update type to cast", "mtUpdate");
				}
				// check that current price recalculation is needed
				if(isCurrentPriceRecalculationNeed(instrumentProperties))
				{
					recalculateCurrentPrice();
				}
			}
			return instrumentProperties;
		}

		/// <summary>
		/// Applies the initial dom.
		/// </summary>
		/// <param name="dom">The dom.</param>
		/// <param name="parsedMessages">parsed messages.</param>
		internal void ApplyInitialDom(DomQuote dom, DomQuote parsedMessages)
		{
			// Rounds both sides of the book in place before handing them to the processor, so the
			// snapshot holds tick-aligned prices.
			InstrumentStateUtility.AdjustByTickSize(dom.Bids, _tickSize);
			InstrumentStateUtility.AdjustByTickSize(dom.Asks, _tickSize);
			_domProcessor.ApplyInitialDom(dom, parsedMessages);
		}

		/// <summary>
		/// Applies the depth of market property.
		/// </summary>
		/// <param name="dom">The quote.</param>
		internal bool ApplyDomQuote(DomQuote dom)
		{
			InstrumentStateUtility.AdjustByTickSize(dom.Bids, _tickSize);
			InstrumentStateUtility.AdjustByTickSize(dom.Asks, _tickSize);
			// Returns whatever the processor reports for the quote.
			return _domProcessor.ApplyQuote(dom);
		}

		/// <summary>
		/// Applies tick with special flag on.
		/// </summary>
		/// <param name="special">The special.</param>
		internal void ApplySpecial(Special special)
		{
			_todayBar.Apply(special);
			recalculateCurrentPrice();
		}

		/// <summary>
		/// Applies the tick.
		/// </summary>
		/// <param name="tick">The tick.</param>
		/// <param name="newHigh">new high.</param>
		/// <param name="newLow">new low.</param>
		internal void ApplyTrade(Trade tick, out bool newHigh, out bool newLow)
		{
			if(_performanceCounterTrades.Enabled)
			{
				// Delay is receipt time minus tick time; the int cast truncates milliseconds and
				// can be negative when clocks differ.
				var diff = DateTime.UtcNow - tick.UtcDateTime;
				_performanceCounterTrades.Increment();
				_performanceCounterTradeDelay.IncrementBy((int)diff.TotalMilliseconds);
			}
			var priceOfTick = DataServerPriceUtility.ConvertToScaledPrice(tick.Price, _tickSize);

			// Compared with the previous LastTrade before it is replaced below, so the tick
			// direction reflects this trade against the last one.
			if(priceOfTick > LastTrade)
				_bate.SetUpTick();
			else if (priceOfTick < LastTrade)
				_bate.SetDownTick();
			else
				_bate.SetFlatTick();
			
			// The bar reports through newHigh/newLow whether this trade set a new daily extreme.
			_todayBar.Apply(tick, out newHigh, out newLow);
			updateLastTrade(priceOfTick, (int)tick.Volume, tick.UtcDateTime);
			// Set before recalculateCurrentPrice, which reads the settlement flag from the same
			// BATE.
			_bate.SetLast(LastPriceType.Trade);
			recalculateCurrentPrice();
			// Any trade invalidates the indicative open, so IndicativeOpenPrice and Volume then
			// return null.
			_indicativeOpenIsValid = false;
		}

		/// <summary>
		/// Applies the best bid ask quote.
		/// </summary>
		/// <param name="bestBidAsk">The best bid and ask quote.</param>
		internal void ApplyBestBidAsk(BestBidAsk bestBidAsk)
		{
			// Rounds the incoming pairs in place, so the day bar and the stored Ask/Bid see
			// tick-aligned prices.
			InstrumentStateUtility.AdjustByTickSize(bestBidAsk.BestBid, _tickSize);
			InstrumentStateUtility.AdjustByTickSize(bestBidAsk.BestAsk, _tickSize);

			_todayBar.Apply(bestBidAsk);
			var utcDateTime = bestBidAsk.UtcDateTime;
			if(bestBidAsk.BestAsk != null)
			{
				// A pair flagged ClearPrice is replaced by a fresh cleared pair with zero volume
				// instead of keeping the incoming values.
				Ask = bestBidAsk.BestAsk.ClearPrice ? new PriceVolumePair(true, ScaledPrice.GetDoublePriceSafe(null), 0) : bestBidAsk.BestAsk;
				BestAskTime = utcDateTime;
				_bate.SetLast(LastPriceType.Ask);
			}
			if(bestBidAsk.BestBid != null)
			{
				Bid = bestBidAsk.BestBid.ClearPrice ? new PriceVolumePair(true, ScaledPrice.GetDoublePriceSafe(null), 0) : bestBidAsk.BestBid;
				BestBidTime = utcDateTime;
				// When both sides are present, bid is processed last, so the last price type ends
				// as Bid.
				_bate.SetLast(LastPriceType.Bid);
			}
			var logger = ComponentHome<ILogger>.GetComponent();
			if(logger.IsQuotesLoggingEnabled)
			{
				logger.Debug(LoggingUtility.BbaToLogString(InstrumentId, Ask, BestAskTime, Bid, BestBidTime, _bate.LastPriceType));
			}
			recalculateCurrentPrice();
		}

		/// <summary>
		/// Applies new instrument state values copying data from newState.
		/// </summary>
		/// <param name="newState">New state.</param>
		internal void ApplyNewState(InstrumentState newState)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(newState, "newState");

			if(!Ask.Equals(newState.Ask))
			{
			    Ask = newState.Ask;
			    BestAskTime = newState.BestAskTime;
			}

			// The check uses PriceVolumePair equality, so an equal pair keeps the current
			// BestBidTime.
			if(!this.Bid.Equals(newState.Bid))
			{
			    Bid = newState.Bid;
			    BestBidTime = newState.BestBidTime;
			}

			if(LastTrade != newState.LastTrade || LastTradeVolume != newState.LastTradeVolume)
			{
				LastTrade = newState.LastTrade;
				LastTradeVolume = newState.LastTradeVolume;
				LastTradeTime = newState.LastTradeTime;
			}

			_todayBar = newState.TodayBar;
			_yesterdayBar = newState.YesterdayBar;
			_dayBeforeYesterdayBar = newState._dayBeforeYesterdayBar;
			_indicativeOpenIsValid = newState._indicativeOpenIsValid;
			// This copies through the public getter, so an invalid indicative open in newState
			// arrives here as a null price.
			_indicativeOpenPrice = newState.IndicativeOpenPrice;
			_indicativeOpenVolume = newState._indicativeOpenVolume;
			recalculateCurrentPrice();
		}

		internal void ClearDomSnapshot()
		{
			_domProcessor = new DomProcessor(InstrumentId);
		}

		#endregion

		#region Resume and suspend

		/// <summary>
		/// Calls are removed by the compiler unless the DEBUG symbol is defined.
		/// </summary>
		[Conditional("DEBUG")]
		private static void checkValidityOfBba(BestBidAsk bestBidAsk)
		{
			var bestAsk = bestBidAsk.BestAsk;
			if(bestAsk != null)
			{
				isPriceVolumePairValid(bestAsk);
			}
			var bestBid = bestBidAsk.BestBid;
			if(bestBid != null)
			{
				isPriceVolumePairValid(bestBid);
			}
		}

		/// <summary>
		/// A cleared pair must carry the "price not set" value and zero volume; any other pair must
		/// carry a real price.
		/// </summary>
		private static bool isPriceVolumePairValid(PriceVolumePair pair)
		{
			if(pair.ClearPrice)
			{
				return pair.Price.Equals(QuoteBase.PriceNotSet) && (pair.Volume == 0);
			}
			return pair.Price.Equals(QuoteBase.PriceNotSet) == false;
		}

		#endregion

		/// <summary>
		/// Replaces all three indicative-open fields at once, without taking the lock and without
		/// recalculating CurrentPrice.
		/// </summary>
		public void ApplyIndicativeOpen(IndicativeOpen indicativeOpen)
		{
			_indicativeOpenIsValid = indicativeOpen.Valid;
			_indicativeOpenPrice = DataServerPriceUtility.ConvertToScaledPrice(indicativeOpen.Price, _tickSize);
			_indicativeOpenVolume = (int)indicativeOpen.Volume;
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			return new ToStringUtility(typeof(InstrumentState))
				.Append("InstrumentId", InstrumentId)
				.Append("LastTrade", LastTrade)
				.Append("LastTradeVolume", LastTradeVolume)
				.Append("LastTradeTime", LastTradeTime)
				.Append("BestBid", BestBid)
				.Append("BestBidVolume", BestBidVolume)
				.Append("BestBidTime", BestBidTime)
				.Append("BestAsk", BestAsk)
				.Append("BestAskVolume", BestAskVolume)
				.Append("BestAskTime", BestAskTime)
				.Append("CurrentPrice", CurrentPrice)
				.Append("TodayDayBarData", TodayBar)
				.Append("YesterdayDayBar", YesterdayBar)
				.Append("DomSnapshot", DomSnapshot)
				.ToString();
		}

		/// <summary>
		/// Returns previous session settlement price. May be used in Net change calculations.
		/// </summary>
		private ScaledPrice getPreviousSettlement()
		{
			// Used for net change; looks only at yesterday's bar.
			return _yesterdayBar != null ? _yesterdayBar.GetSettlementOrLast() : null;
		}

		/// <summary>
		/// Update state with Session Master Table update.
		/// </summary>
		private InstrumentProperties applyMTUpdate(SessionMTData sessionMTData)
		{
			InstrumentProperties instrumentProperties = new InstrumentProperties();

			if (sessionMTData.DayOffset == DayOffsetType.Today)
			{
				if(_todayBar != null)
				{
					instrumentProperties.TodayBarProperties = _todayBar.Apply(sessionMTData);
				}
			}
			else if(sessionMTData.DayOffset == DayOffsetType.Yesterday && _yesterdayBar != null)
			{
				instrumentProperties.YesterdayBarProperties = _yesterdayBar.Apply(sessionMTData);
			}
			return instrumentProperties;
		}

		/// <summary>
		/// Update state with Clear Master Table update.
		/// </summary>
		private InstrumentProperties applyMTUpdate(ClearData clearMTData)
		{
			InstrumentProperties instrumentProperties = new InstrumentProperties();

			if(clearMTData.DataCleared)
			{
				if(clearMTData.DayOffset == DayOffsetType.Today)
				{
					if(_todayBar != null)
					{
						instrumentProperties.TodayBarProperties = _todayBar.ClearData();
					}
				}
				else if(clearMTData.DayOffset == DayOffsetType.Yesterday && _yesterdayBar != null)
				{
					instrumentProperties.YesterdayBarProperties = _yesterdayBar.ClearData();
				}
			}
			return instrumentProperties;
		}

		/// <summary>
		/// Update state with Contract Master Table update.
		/// </summary>
		private InstrumentProperties applyMTUpdate(ContractMTData contractMTData)
		{
			InstrumentProperties instrumentProperties = new InstrumentProperties();

			InstrumentStatePropertyType stateProperties = InstrumentStatePropertyType.None;
			// When the update carries no BATE, the last price type is inferred from which fields
			// arrived; with several present, the trade block runs last and wins.
			bool bateNotSet = contractMTData.BATe == MTUpdateBase.BateNotSet;
			if(!contractMTData.LastAsk.Equals(MTUpdateBase.PriceNotSet) || contractMTData.ExplicitUpdateFlags.HasFlag(MtClearField.LastAsk))
			{
				var lastAskPrice = DataServerPriceUtility.AdjustByTickSize(contractMTData.LastAsk, _tickSize);
				if(Ask.Price.Equals(lastAskPrice) == false)
				{
					Ask.SetPrice(lastAskPrice);
					stateProperties |= InstrumentStatePropertyType.Ask;
				}
				ulong? lastAskVolume = (ulong?)contractMTData.LastAskSize;
				if(contractMTData.ExplicitUpdateFlags.HasFlag(MtClearField.LastAsk) || lastAskVolume != null)
				{
					if(Ask.Volume != lastAskVolume)
					{
						// An explicit clear with no size sets the volume to zero.
						Ask.SetVolume(lastAskVolume ?? 0);
						stateProperties |= InstrumentStatePropertyType.Ask;
					}
				}
				if (bateNotSet)
				{
					_bate.SetLast(LastPriceType.Ask);
					stateProperties |= InstrumentStatePropertyType.Bate;
				}
			}

			if(!contractMTData.LastBid.Equals(MTUpdateBase.PriceNotSet) || contractMTData.ExplicitUpdateFlags.HasFlag(MtClearField.LastBid))
			{
				var lastBidPrice = DataServerPriceUtility.AdjustByTickSize(contractMTData.LastBid, _tickSize);
				if(Bid.Price.Equals(lastBidPrice) == false)
				{
					Bid.SetPrice(lastBidPrice);
					stateProperties |= InstrumentStatePropertyType.Bid;
				}
				ulong? lastBidVolume = (ulong?)contractMTData.LastBidSize;
				if(contractMTData.ExplicitUpdateFlags.HasFlag(MtClearField.LastBid) || lastBidVolume != null)
				{
					if (Bid.Volume != lastBidVolume)
					{
						Bid.SetVolume(lastBidVolume ?? 0);
						stateProperties |= InstrumentStatePropertyType.Bid;
					}
				}
				if (bateNotSet)
				{
					_bate.SetLast(LastPriceType.Bid);
					stateProperties |= InstrumentStatePropertyType.Bate;
				}
			}

			if(!contractMTData.LastTrade.Equals(MTUpdateBase.PriceNotSet) || contractMTData.ExplicitUpdateFlags.HasFlag(MtClearField.LastTrade))
			{
				var newLastTradePrice = DataServerPriceUtility.ConvertToScaledPrice(contractMTData.LastTrade, _tickSize);
				if(newLastTradePrice != LastTrade)
				{
					stateProperties |= InstrumentStatePropertyType.LastTradePrice;
					LastTrade = newLastTradePrice;
				}

				var newLastTradeVolume = contractMTData.LastTradeSize;
				if (contractMTData.ExplicitUpdateFlags.HasFlag(MtClearField.LastTrade) || newLastTradeVolume != null)
				{
					if (LastTradeVolume != newLastTradeVolume)
					{
						stateProperties |= InstrumentStatePropertyType.LastTradeVolume;
						LastTradeVolume = newLastTradeVolume;
					}
				}
				// Uses the line-time minute value when it is valid, otherwise the update's own UTC
				// time.
				var newLastTradeTime = fromLineTimeMinutesToUtc(contractMTData.TradeTime) ?? contractMTData.UtcDateTime;
				if(LastTradeTime == null || LastTradeTime != newLastTradeTime)
				{
					stateProperties |= InstrumentStatePropertyType.LastTradeTime;
					LastTradeTime = newLastTradeTime;
				}
				if (bateNotSet)
				{
					_bate.SetLast(LastPriceType.Trade);
					stateProperties |= InstrumentStatePropertyType.Bate;
				}
			}
			// An explicit BATE value replaces the whole state, including anything inferred above.
			if(contractMTData.BATe != MTUpdateBase.BateNotSet && _bate.RawBate != contractMTData.BATe)
			{
				_bate = new BATE((byte)contractMTData.BATe);
				stateProperties |= InstrumentStatePropertyType.Bate;
			}

			// Validity changes only on an explicit flag; a price or volume alone does not
			// revalidate the indicative open.
			if (contractMTData.ExplicitUpdateFlags.HasFlag(MtClearField.IndicativeOpenStatus))
			{
				_indicativeOpenIsValid = contractMTData.IndicativeOpenStatus;
			}

			if(!contractMTData.IndicativeOpenPrice.Equals(MTUpdateBase.PriceNotSet) || contractMTData.ExplicitUpdateFlags.HasFlag(MtClearField.IndicativeOpenPrice))
			{
				var newIndicativeOpenPrice = DataServerPriceUtility.ConvertToScaledPrice(contractMTData.IndicativeOpenPrice, _tickSize);
				if (_indicativeOpenPrice != newIndicativeOpenPrice)
				{
					_indicativeOpenPrice = newIndicativeOpenPrice;
					stateProperties |= InstrumentStatePropertyType.IndicativeOpenPrice;
				}
			}

			if(contractMTData.IndicativeOpenVolume != MTUpdateBase.VolumeNotSet || contractMTData.ExplicitUpdateFlags.HasFlag(MtClearField.IndicativeOpenVolume))
			{
				var newIndicativeOpenVolume = contractMTData.IndicativeOpenVolume;
				if(_indicativeOpenVolume != newIndicativeOpenVolume)
				{
					_indicativeOpenVolume = (int)newIndicativeOpenVolume;
					stateProperties |= InstrumentStatePropertyType.IndicativeOpenVolume;
				}
			}
			instrumentProperties.StateProperties = stateProperties;
			return instrumentProperties;
		}

		/// <summary>
		/// Recalculate Current Price.
		/// </summary>
		private void recalculateCurrentPrice()
		{
			
			if(IsSettled)
			{
				// If security has been settled use settlement price.
				CurrentPrice = _todayBar.Settlement;
				return;
			}

			if(_todayBar.Last != null)
			{
				CurrentPrice = _todayBar.Last;
				return;
			}

			if(LastTrade != null)
			{
				CurrentPrice = LastTrade;
				return;
			}

			if(_yesterdayBar != null && _yesterdayBar.Settlement != null)
			{
				CurrentPrice = _yesterdayBar.Settlement;
				return;
			}

			CurrentPrice = null;
		}

		/// <summary>
		/// Calculates difference between last and previous settlement price.
		/// </summary>
		private ScaledPrice calculateNetChange(ScaledPrice last)
		{
			var yesterdaySettlement = getPreviousSettlement();
			return (last != null && yesterdaySettlement != null) ? last - yesterdaySettlement : null;
		}

		/// <summary>
		/// Calculates price direction (up, down, or flat) of netChange property
		/// </summary>
		/// <seealso cref="DataServerPriceUtility"/>
		private static PriceDirection calculatePriceDirection(ScaledPrice netChange)
		{
			// A missing net change is reported as Flat, the same as a zero one.
			return netChange == null || netChange.DecimalPrice == 0m
								? PriceDirection.Flat
								: netChange.DecimalPrice > 0m
									? PriceDirection.Up
									: PriceDirection.Down;
		}

		/// <summary>
		/// Sets price, volume and time together so they always describe the same trade.
		/// </summary>
		private void updateLastTrade(ScaledPrice lastTrade, int? lastTradeVolume, DateTime? lastTradeTime)
		{
			LastTrade = lastTrade;
			LastTradeVolume = lastTradeVolume;
			LastTradeTime = lastTradeTime;
		}

		/// <summary>
		/// Checks if need to recalculate current price.
		/// </summary>
		private bool isCurrentPriceRecalculationNeed(InstrumentProperties instrumentProperties)
		{
			if(checkFlagExist(instrumentProperties.TodayBarProperties, InstrumentBarPropertyType.Settlement)
				|| checkFlagExist(instrumentProperties.TodayBarProperties, InstrumentBarPropertyType.Close)
				|| checkFlagExist(instrumentProperties.YesterdayBarProperties, InstrumentBarPropertyType.Settlement)
				|| checkFlagExist(instrumentProperties.TodayBarProperties, InstrumentBarPropertyType.Settlement)
				|| checkFlagExist(instrumentProperties.StateProperties, InstrumentStatePropertyType.LastTradePrice))
			{
				return true;
			}
			return false;
		}

		private bool checkFlagExist(InstrumentStatePropertyType enumeration, InstrumentStatePropertyType flag)
		{
			// True only when every bit of flag is set; a zero flag always matches.
			return (enumeration & flag) == flag;
		}

		private bool checkFlagExist(InstrumentBarPropertyType enumeration, InstrumentBarPropertyType flag)
		{
			return (enumeration & flag) == flag;
		}
	}
}
