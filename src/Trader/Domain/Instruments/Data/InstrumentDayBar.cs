/*
 * Keeps one instrument's trading-day bar (open, high, low, last, settlement, settlement time,
 * volume and trading date) and updates it from several kinds of market data. The public
 * constructor seeds it from a session snapshot. Later updates arrive through the Apply overloads
 * for session updates, trades, best bid/ask quotes and special quotes, or through ApplyCorrection.
 * Quote and trade handling looks up the instrument's metadata on each call, and its high/low rule
 * decides which prices may move High, Low, Open and Last. Property setters log each change when
 * quote logging was enabled when the bar was built.
 */
using System;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using System.Diagnostics;
using QUAREVIA.Market.Domain.Data.Quote;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.MasterTable.Data.Session;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using QUAREVIA.Trader.Domain.Instruments.TimeManager;
using Quote = QUAREVIA.Market.Domain.Data.Quote;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
	[DebuggerDisplay("Date:{TradingDate}, O:{Open}, H:{High}, L:{Low}, L:{Last}")]
	public sealed class InstrumentDayBar
	{
		/// <summary>
		/// Read once when the bar is built, so a later change to the logger's setting does not
		/// affect this instance.
		/// </summary>
		private readonly bool _isQuotesLoggingEnabled = ComponentHome<ILogger>.GetComponent().IsQuotesLoggingEnabled;
		private ScaledPrice _open;
		private ScaledPrice _high;
		private ScaledPrice _low;
		private ScaledPrice _last;
		private ScaledPrice _settlement;
		private DateTime? _settlementTime;
		/// <summary>
		/// Divisor used in every price conversion after construction. It is never zero, because
		/// both constructors substitute 1.
		/// </summary>
		private readonly decimal _tickSize;

		#region Constructors

		internal InstrumentDayBar(int instrumentId = 0)
		{
			_tickSize = 1m;
			InstrumentId = instrumentId;
		}

		/// <summary>
		/// Every session price is converted with the caller's scale and raw tick size. The
		/// settlement time, volume and trade date are copied as given.
		/// </summary>
		public InstrumentDayBar(ISessionData sessionData, bool priceCouldBeNegative, Market.Domain.Data.DisplayScale scale, decimal tickSize, int instrumentId, bool is32BitPrices)
		{
			// A zero tick size becomes 1. For example, a tickSize of 0 stores 1, while 0.25 stores
			// 0.25.
			_tickSize = (tickSize == 0) ? 1 : tickSize;
			InstrumentId = instrumentId;
			_high = DataServerPriceUtility.ConvertToScaledPrice(sessionData.SessionHiPrice, priceCouldBeNegative, scale, tickSize, is32BitPrices);
			_low = DataServerPriceUtility.ConvertToScaledPrice(sessionData.SessionLowPrice, priceCouldBeNegative, scale, tickSize, is32BitPrices);
			_open = DataServerPriceUtility.ConvertToScaledPrice(sessionData.SessionOpenPrice, priceCouldBeNegative, scale, tickSize, is32BitPrices);
			_last = DataServerPriceUtility.ConvertToScaledPrice(sessionData.SessionClosePrice, priceCouldBeNegative, scale, tickSize, is32BitPrices);
			_settlement = DataServerPriceUtility.ConvertToScaledPrice(sessionData.Settlement, priceCouldBeNegative,
				scale, tickSize, is32BitPrices);
			_settlementTime = sessionData.SettlementTime;
			Volume = sessionData.Volume;
			TradingDate = sessionData.TradeDateUtc;
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// Each price setter logs the new value through logDayBarChanges. Assigning the same value
		/// is still logged.
		/// </summary>
		public ScaledPrice Open { get { return _open; } set { _open = value; logDayBarChanges("Open", _open); } }
		public ScaledPrice High { get { return _high; } set { _high = value; logDayBarChanges("High", _high); } }
		public ScaledPrice Low { get { return _low; } set { _low = value; logDayBarChanges("Low", _low); } }
		public ScaledPrice Last { get { return _last; } set { _last = value; logDayBarChanges("Last", _last); } }
		public ScaledPrice Settlement { get { return _settlement; } set { _settlement = value; logDayBarChanges("Settlement", _settlement); } }
		/// <summary>
		/// Read-only. It changes only in the constructor, in Apply(SessionMTData) and in ClearData.
		/// </summary>
		public DateTime? SettlementTime { get { return _settlementTime; } }
		public ulong Volume { get; private set; }
		public DateTime? TradingDate { get; private set; }
		public int InstrumentId { get; private set; }
		#endregion Properties

		#region Public methods

		/// <summary>
		/// Merges a session update and returns a mask with one flag for each field whose value
		/// actually changed. A price field is skipped only when it holds PriceNotSet and its
		/// MtClearField flag is absent. When the clear flag is present, the sentinel is still
		/// passed to the conversion.
		/// </summary>
		public InstrumentBarPropertyType Apply(SessionMTData sessionMTData)
		{
			var fieldsMask = InstrumentBarPropertyType.None;

			if (!(sessionMTData.Open.Equals(MTUpdateBase.PriceNotSet) && !sessionMTData.ExplicitUpdateFlags.HasFlag(MtClearField.Open)))
			{
				var open = DataServerPriceUtility.ConvertToScaledPrice(sessionMTData.Open, _tickSize);
				if (Open != open) { Open = open; fieldsMask |= InstrumentBarPropertyType.Open; }
			}
			if (!(sessionMTData.High.Equals(MTUpdateBase.PriceNotSet) && !sessionMTData.ExplicitUpdateFlags.HasFlag(MtClearField.High)))
			{
				var high = DataServerPriceUtility.ConvertToScaledPrice(sessionMTData.High, _tickSize);
				if (High != high) { High = high; fieldsMask |= InstrumentBarPropertyType.High; }
			}
			if (!(sessionMTData.Low.Equals(MTUpdateBase.PriceNotSet) && !sessionMTData.ExplicitUpdateFlags.HasFlag(MtClearField.Low)))
			{
				var low = DataServerPriceUtility.ConvertToScaledPrice(sessionMTData.Low, _tickSize);
				if (Low != low) { Low = low; fieldsMask |= (InstrumentBarPropertyType.Low); }
			}

			if (!(sessionMTData.Close.Equals(MTUpdateBase.PriceNotSet) && !sessionMTData.ExplicitUpdateFlags.HasFlag(MtClearField.Close)))
			{
				var close = DataServerPriceUtility.ConvertToScaledPrice(sessionMTData.Close, _tickSize);
				if (Last != close) { Last = close; fieldsMask |= InstrumentBarPropertyType.Close; }
			}
			if (!(sessionMTData.Settlement.Equals(MTUpdateBase.PriceNotSet) && !sessionMTData.ExplicitUpdateFlags.HasFlag(MtClearField.Settlement)))
			{
				var settlement = DataServerPriceUtility.ConvertToScaledPrice(sessionMTData.Settlement, _tickSize);
				if (Settlement != settlement) { Settlement = settlement; fieldsMask |= InstrumentBarPropertyType.Settlement; }
			}
			// An INVALID_TIME date with the LastDate flag clears TradingDate to null. Any other
			// date replaces it.
			if (sessionMTData.TradingDate != QUAREVIAEpoch.INVALID_TIME || sessionMTData.ExplicitUpdateFlags.HasFlag(MtClearField.LastDate))
			{
				DateTime? tradingDate = (sessionMTData.TradingDate == QUAREVIAEpoch.INVALID_TIME) ? new DateTime?() : sessionMTData.TradingDate;
				if (TradingDate != tradingDate)
				{
					TradingDate = tradingDate;
					fieldsMask |= (InstrumentBarPropertyType.TradingDate);
				}
			}
			// This runs after the trading-date step, so a settlement time in the same update is
			// anchored to the newly applied date.
			if (sessionMTData.TimeOfSettlement != MTUpdateBase.TimeNotSet || sessionMTData.ExplicitUpdateFlags.HasFlag(MtClearField.TimeOfSettlement))
			{
				// With no trading date, today's UTC date is the anchor. The CST time of day is
				// combined with it and converted to UTC.
				var todayOrLastTradingDay = TradingDate.HasValue ? TradingDate.Value : DateTime.UtcNow.Date;
				var timeOfSettlement = (sessionMTData.TimeOfSettlement == MTUpdateBase.TimeNotSet) ? (DateTime?)null : ATime.ConstructFromCST(todayOrLastTradingDay, sessionMTData.TimeOfSettlement).TimeUtc;
				if (_settlementTime != timeOfSettlement)
				{
					_settlementTime = timeOfSettlement;
					fieldsMask |= InstrumentBarPropertyType.TimeOfSettlement;
				}
			}
			// With the TotalVolume flag and a VolumeNotSet value, the sentinel itself is stored as
			// the volume.
			if (sessionMTData.DailyVolume != MTUpdateBase.VolumeNotSet || sessionMTData.ExplicitUpdateFlags.HasFlag(MtClearField.TotalVolume))
			{
				if (Volume != sessionMTData.DailyVolume)
				{
					Volume = sessionMTData.DailyVolume;
					fieldsMask |= InstrumentBarPropertyType.DailyVolume;
				}
			}
			return fieldsMask;
		}

		/// <summary>
		/// Writes the backing fields directly, so nothing is logged. It reports every field as
		/// changed even when a field was already empty.
		/// </summary>
		public InstrumentBarPropertyType ClearData()
		{
			_open = null;
			_high = null;
			_low = null;
			_last = null;
			_settlement = null;
			_settlementTime = null;
			Volume = 0;
			TradingDate = null;
			return InstrumentBarPropertyType.Open
			       | InstrumentBarPropertyType.High
			       | InstrumentBarPropertyType.Low
			       | InstrumentBarPropertyType.Close
			       | InstrumentBarPropertyType.Settlement
			       | InstrumentBarPropertyType.TimeOfSettlement
			       | InstrumentBarPropertyType.DailyVolume
			       | InstrumentBarPropertyType.TradingDate;
		}

		/// <summary>
		/// Returns false when no metadata exists for the quote's instrument or when the rule is not
		/// handled. A side that is missing or holds PriceNotSet becomes null before the rule is
		/// applied.
		/// </summary>
		internal bool Apply(Quote.BestBidAsk bestBidAsk)
		{
			var metadata = ComponentHome<IMetadataAccess>.GetComponent().GetInstrumentMetadataByInstrumentId(bestBidAsk.InstrumentId);
			if (metadata == null)
			{
				return false;
			}

			var highLowRule = metadata.HighLowRule;

			ScaledPrice bestBid = (bestBidAsk.BestBid != null && bestBidAsk.BestBid.Price != Quote.QuoteBase.PriceNotSet)
				? DataServerPriceUtility.ConvertToScaledPrice(bestBidAsk.BestBid.Price, _tickSize)
				: null;

			ScaledPrice bestAsk = (bestBidAsk.BestAsk != null && bestBidAsk.BestAsk.Price != Quote.QuoteBase.PriceNotSet)
				? DataServerPriceUtility.ConvertToScaledPrice(bestBidAsk.BestAsk.Price, _tickSize)
				: null;

			switch (highLowRule)
			{
				// This rule only extends a High or Low that already exists. It never seeds them
				// and never touches Open.
				case Metadata.HighLowRule.BidHighAskLowButNotFirst:
					return applyAccordingBidHighAskLowButNotFirst(bestBid, bestAsk);

				case Metadata.HighLowRule.BidHighAskLowCanBeFirst:
					return applyAccordingBidHighAskLowCanBeFirst(bestBid, bestAsk);

				// Both sides can widen either end of the range and can seed Open. For example,
				// with High 100, a bid of 101 and an ask of 102, High becomes 102.
				case Metadata.HighLowRule.BidOrAskHighOrLow:
					return applyAccordingBidOrAskHighOrLow(bestBid, bestAsk);

				case Metadata.HighLowRule.BidOnly:
				case Metadata.HighLowRule.BTS:
					return applyAccordingBidOnlyOrBTS(bestBid);

				case Metadata.HighLowRule.AskOnly:
				case Metadata.HighLowRule.ATS:
					return applyAccordingAskOnlyOrATS(bestAsk);

				default:
					return false;
			}
		}

		/// <summary>
		/// The trade's volume is always added. Open, High, Low and Last move only when
		/// canApplyTrade allows it.
		/// </summary>
		public void Apply(Quote.Trade tick, out bool newHigh, out bool newLow)
		{
			bool isSettlementTime;
			var last = applyTrade(tick, out newHigh, out newLow, out isSettlementTime);
			if (canApplyTrade())
				Last = last;
		}

		public void Apply(Quote.Special special)
		{
			// Each field is overwritten only when its incoming value is set, without comparing it
			// to the current value.
			if (DoubleUtil.IsValueSet(special.High))
			{
				High = DataServerPriceUtility.ConvertToScaledPrice(special.High, _tickSize);
			}
			if (DoubleUtil.IsValueSet(special.Low))
			{
				Low = DataServerPriceUtility.ConvertToScaledPrice(special.Low, _tickSize);
			}
			if (DoubleUtil.IsValueSet(special.Open))
			{
				Open = DataServerPriceUtility.ConvertToScaledPrice(special.Open, _tickSize);
			}
			if (DoubleUtil.IsValueSet(special.Close))
			{
				Last = DataServerPriceUtility.ConvertToScaledPrice(special.Close, _tickSize);
			}
			if (DoubleUtil.IsValueSet(special.Settlement))
			{
				Settlement = DataServerPriceUtility.ConvertToScaledPrice(special.Settlement, _tickSize);
			}
			// ulong.MaxValue marks a volume that was not sent.
			if (special.DailyVolume != ulong.MaxValue)
			{
				Volume = special.DailyVolume;
			}
		}

		/// <summary>
		/// Applies a correction only when its calendar date equals the bar's trading date.
		/// </summary>
		internal bool ApplyCorrection(Quote.TradeBase quote, DateTime correctionTime)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(quote, "quote");
			if (!TradingDate.HasValue || TradingDate.Value.Date != correctionTime.Date)
			{
				return false;
			}
			if (quote is Quote.Trade)
			{
				bool isSettlementTime;
				bool newLow;
				bool newHigh;
				// Last is not updated on this path, but the trade's volume is still added. The
				// result is true when High or Low moved or Open was seeded.
				applyTrade((Quote.Trade)quote, out newHigh, out newLow, out isSettlementTime);
				return newLow || newHigh || isSettlementTime;
			}
			// A bid/ask correction uses the metadata rule. Any other quote type returns false.
			return (quote is Quote.BestBidAsk) && Apply((Quote.BestBidAsk)quote);
		}

		public ScaledPrice GetSettlementOrLast()
		{
			// Null settlement falls back to the last price.
			return Settlement ?? Last;
		}

		#endregion Public methods

		#region Private methods

		/// <summary>
		/// The last out value is true when this trade seeded Open. canApplyTrade is evaluated again
		/// for each step, so the metadata is looked up up to three times.
		/// </summary>
		private ScaledPrice applyTrade(Quote.Trade trade, out bool newHigh, out bool newLow, out bool newOpen)
		{
			newHigh = newLow = false;
			var last = DataServerPriceUtility.ConvertToScaledPrice(trade.Price, _tickSize);
			var volume = trade.Volume;
			newOpen = canApplyTrade() && setOpenIfNull(last);
			if (canApplyTrade() && (High == null || last > High))
			{
				High = last;
				newHigh = true;
			}
			if (canApplyTrade() && (Low == null || last < Low))
			{
				Low = last;
				newLow = true;
			}
			// Volume is accumulated under every rule, including bid-only and ask-only.
			Volume += volume;

			return last;
		}

		private bool applyAccordingBidOrAskHighOrLow(ScaledPrice bestBid, ScaledPrice bestAsk)
		{
			// The non-short-circuit | makes sure both sides are applied even when the bid already
			// changed the bar.
			return setBidOrAskHighOrLow(bestBid) | setBidOrAskHighOrLow(bestAsk);
		}

		/// <summary>
		/// The bid widens the range, can seed Open, and also becomes Last. A null bid leaves the
		/// bar unchanged.
		/// </summary>
		private bool applyAccordingBidOnlyOrBTS(ScaledPrice bestBid)
		{
			var domainChanged = setBidOrAskHighOrLow(bestBid);
			if (bestBid != null && Last != bestBid)
			{
				domainChanged = true;
				Last = bestBid;
			}
			return domainChanged;
		}

		private bool applyAccordingAskOnlyOrATS(ScaledPrice bestAsk)
		{
			var domainChanged = setBidOrAskHighOrLow(bestAsk);
			if (bestAsk != null && Last != bestAsk)
			{
				domainChanged = true;
				Last = bestAsk;
			}
			return domainChanged;
		}

		/// <summary>
		/// A null High or Low is seeded with the price, and a null Open is also seeded. The result
		/// is true if any of the three changed.
		/// </summary>
		private bool setBidOrAskHighOrLow(ScaledPrice bestPrice)
		{
			var changed = false;
			if (bestPrice != null)
			{
				if (bestPrice > High || High == null)
				{
					High = bestPrice;
					changed = true;
				}
				if (bestPrice < Low || Low == null)
				{
					Low = bestPrice;
					changed = true;
				}
				changed |= setOpenIfNull(bestPrice);
			}

			return changed;
		}

		private bool setOpenIfNull(ScaledPrice newOpen)
		{
			if (Open != null)
			{
				return false;
			}

			Open = newOpen;
			return true;
		}

		/// <summary>
		/// The bid only raises High and the ask only lowers Low. A null High or Low takes the first
		/// price, and Open is left alone.
		/// </summary>
		private bool applyAccordingBidHighAskLowCanBeFirst(ScaledPrice bestBid, ScaledPrice bestAsk)
		{
			var changed = false;
			if (bestBid != null && (High == null || bestBid > High))
			{
				High = bestBid;
				changed = true;
			}

			if (bestAsk != null && (Low == null || bestAsk < Low))
			{
				Low = bestAsk;
				changed = true;
			}

			return changed;
		}

		private bool applyAccordingBidHighAskLowButNotFirst(ScaledPrice bestBid, ScaledPrice bestAsk)
		{
			var changed = false;

			if (High != null && bestBid != null && bestBid > High)
			{
				High = bestBid;
				changed = true;
			}

			if (Low != null && bestAsk != null && bestAsk < Low)
			{
				Low = bestAsk;
				changed = true;
			}
			return changed;
		}

		private void logDayBarChanges(string fieldname, object val)
		{
			if (_isQuotesLoggingEnabled)
			{
				ComponentHome<ILogger>.GetComponent().Debug(new ToStringUtility(typeof(InstrumentDayBar)).Append("InstrumentId", InstrumentId).Append("TradingDate", TradingDate).Append(fieldname, val));
			}
		}

		/// <summary>
		/// Returns false when the instrument has no metadata, or when its rule is BidOnly or
		/// AskOnly. BTS and ATS still accept trades.
		/// </summary>
		private bool canApplyTrade()
		{
			var metadata = ComponentHome<IMetadataAccess>.GetComponent().GetInstrumentMetadataByInstrumentId(InstrumentId);
			if (metadata == null)
			{
				return false;
			}

			return metadata.HighLowRule != HighLowRule.BidOnly && metadata.HighLowRule != HighLowRule.AskOnly;
		}

		#endregion Private methods

		public override string ToString()
		{
			return new ToStringUtility(typeof(InstrumentDayBar)).Append("Open", Open).Append("High", High).Append("Low", Low).Append("Last", Last).Append("Volume", Volume).Append("Settlement", Settlement).Append("TradingDate", TradingDate).Append("InstrumentId", InstrumentId).ToString();
		}
	}
}
