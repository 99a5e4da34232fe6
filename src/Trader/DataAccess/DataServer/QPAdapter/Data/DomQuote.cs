using System;
using QUAREVIA.Market.Domain.Data.Basic;
using QUAREVIA.Market.Domain.Data.Quote;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data
{
	/// <summary>
	/// A depth-of-market message from the data server: a snapshot or a change of price levels, with the
	/// message flags of the 2013 DOM format.
	/// </summary>
	public sealed class DomQuote : QUAREVIA.Market.Domain.Data.Quote.DoM
	{
		public DomQuote(DateTime utcDateTime, int instrumentId)
			: base(utcDateTime, instrumentId)
		{
		}

		/// <summary>
		/// The base takes bids before asks; this constructor takes asks first and passes them on in
		/// the base's order.
		/// </summary>
		public DomQuote(DateTime utcDateTime, int instrumentId, PriceVolumeList asks, PriceVolumeList bids)
			: base(utcDateTime, instrumentId, bids, asks)
		{
		}

		/// <summary>
		/// The message is one part of a snapshot sent in several parts.
		/// </summary>
		public bool IsPartial { get; set; }

		/// <summary>
		/// Set together with the flags of the 2013 DOM format, as the summary describes.
		/// </summary>
		public bool IsPriceBookChanged { get; set; }

		public int MessageSequence { get; set; }
	}
}
