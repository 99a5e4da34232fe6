using System;
using QUAREVIA.Framework.Domain.Data;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data
{
	/// <summary>
	/// A master table update of the contract part of an instrument: last bid, ask and trade (BATe), volumes,
	/// open interest and indicative open.
	/// </summary>
	public sealed class ContractMTData : MTUpdateBase
	{
		public ContractMTData(int instrumentId, DateTime utcDateTime)
			: base(instrumentId, utcDateTime)
		{
			// PriceNotSet is double.MinValue, so a price of 0 stays a real price.
			LastBid = LastAsk = LastTrade = IndicativeOpenPrice = PriceNotSet;
			// VolumeNotSet is 0, so a real indicative open volume of 0 reads the same as an unset
			// one.
			IndicativeOpenVolume = (uint)VolumeNotSet;
			// A real BATe is a byte, at most 255, so uint.MaxValue can't be mistaken for one.
			BATe = BateNotSet;
		}

		public double LastBid { get; set; }
		public double LastAsk { get; set; }
		public double LastTrade { get; set; }

		/// <summary>
		/// Sizes use null for not set instead of a marker value.
		/// </summary>
		public int? LastBidSize { get; set; }
		public int? LastAskSize { get; set; }
		public int? LastTradeSize { get; set; }

		/// <summary>
		/// The raw BATe byte, or <see cref="MTUpdateBase.BateNotSet"/>.
		/// </summary>
		public uint BATe { get; set; }

		/// <summary>
		/// Line-time minutes of the last bid/ask and of the last trade, when the update carries them.
		/// </summary>
		public int? BidAskTime { get; set; }
		public int? TradeTime { get; set; }

		public ulong? DailyVolume { get; set; }
		public ulong? YesterdayDailyVolume { get; set; }
		public ulong? OpenInterest { get; set; }
		public ulong? YesterdayOpenInterest { get; set; }
		/// <summary>
		/// The constructor leaves the tick counts at 0, not at TicksCountNotSet.
		/// </summary>
		public uint UpTicks { get; set; }
		public uint DownTicks { get; set; }

		public double IndicativeOpenPrice { get; set; }
		public uint IndicativeOpenVolume { get; set; }
		public bool IndicativeOpenStatus { get; set; }

		public override string ToString()
		{
			return new ToStringUtility(typeof(ContractMTData))
				.AppendBase(base.ToString())
				.Append("LastBid", LastBid).Append("LastBidSize", LastBidSize)
				.Append("LastAsk", LastAsk).Append("LastAskSize", LastAskSize)
				.Append("LastTrade", LastTrade).Append("LastTradeSize", LastTradeSize)
				.Append("BATe", BATe).Append("TradeTime", TradeTime)
				.Append("IndicativeOpenPrice", IndicativeOpenPrice).Append("IndicativeOpenVolume", IndicativeOpenVolume)
				.ToString();
		}
	}
}
