using System;
using QUAREVIA.Framework.Domain.Data;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data
{
	/// <summary>
	/// A master table update of one trading session (today's or yesterday's bar) of an instrument.
	/// </summary>
	public sealed class SessionMTData : MTUpdateBase
	{
		public SessionMTData(int instrumentId, DateTime utcDateTime)
			: base(instrumentId, utcDateTime)
		{
			// Every price starts as PriceNotSet, so 0 can be a real price.
			Open = High = Low = Close = Settlement = PriceNotSet;
			OpenRangeHigh = OpenRangeLow = CloseRangeHigh = CloseRangeLow = MarkerPrice = PriceNotSet;
			// TimeNotSet is -1 because 0 is a real time, midnight.
			TimeOfSettlement = TimeOfHigh = TimeOfLow = TimeNotSet;
			// TotalOpenInterest gets no not-set value and stays 0, so a missing and a zero open
			// interest look alike.
			DailyVolume = VolumeNotSet;
			// INVALID_TIME, not default(DateTime), marks a missing trading date; test against that
			// constant.
			TradingDate = QUAREVIA.Framework.Domain.DataContract.QUAREVIAEpoch.INVALID_TIME;
		}

		public double Open { get; set; }
		public double High { get; set; }
		public double Low { get; set; }
		public double Close { get; set; }
		public double Settlement { get; set; }
		public double OpenRangeHigh { get; set; }
		public double OpenRangeLow { get; set; }
		public double CloseRangeHigh { get; set; }
		public double CloseRangeLow { get; set; }
		public double MarkerPrice { get; set; }

		/// <summary>
		/// Minutes since the midnight of the trading date (line time), or <see cref="MTUpdateBase.TimeNotSet"/>.
		/// </summary>
		public int TimeOfSettlement { get; set; }

		/// <summary>
		/// Minutes since the midnight of the trading date (line time) of the high and the low, or <see cref="MTUpdateBase.TimeNotSet"/>.
		/// </summary>
		public int TimeOfHigh { get; set; }
		public int TimeOfLow { get; set; }

		public ulong DailyVolume { get; set; }

		public ulong TotalOpenInterest { get; set; }

		public DateTime TradingDate { get; set; }

		public override string ToString()
		{
			return new ToStringUtility(typeof(SessionMTData))
				.AppendBase(base.ToString())
				.Append("Open", Open).Append("High", High).Append("Low", Low).Append("Close", Close)
				.Append("Settlement", Settlement).Append("TimeOfSettlement", TimeOfSettlement)
				.Append("DailyVolume", DailyVolume).Append("TradingDate", TradingDate)
				.ToString();
		}
	}
}
