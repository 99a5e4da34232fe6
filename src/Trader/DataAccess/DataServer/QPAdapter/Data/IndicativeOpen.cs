/*
 * Holds one instrument's indicative open as a value that does not change: the constructor sets
 * every property once, and ToString lists all of them.
 */
using System;
using QUAREVIA.Framework.Domain.Data;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data
{
	/// <summary>
	/// The indicative opening price and matched volume of an instrument before the market opens.
	/// </summary>
	public sealed class IndicativeOpen
	{
		/// <summary>
		/// valid is stored as given and is not derived from price or volume. A reader should check
		/// Valid before using Price or Volume.
		/// </summary>
		public IndicativeOpen(int instrumentId, DateTime utcDateTime, double price, ulong volume, bool valid)
		{
			InstrumentId = instrumentId;
			UtcDateTime = utcDateTime;
			Price = price;
			Volume = volume;
			Valid = valid;
		}

		public int InstrumentId { get; private set; }
		public DateTime UtcDateTime { get; private set; }
		public double Price { get; private set; }
		public ulong Volume { get; private set; }
		public bool Valid { get; private set; }

		public override string ToString()
		{
			return new ToStringUtility(typeof(IndicativeOpen))
				.Append("InstrumentId", InstrumentId).Append("UtcDateTime", UtcDateTime)
				.Append("Price", Price).Append("Volume", Volume).Append("Valid", Valid)
				.ToString();
		}
	}
}
