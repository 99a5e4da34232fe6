using System;

namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
	/// <summary>
	/// Used to filter tick types.  Each of the tick types can be enabled individually. 
	/// </summary>
	[Flags]
	public enum TickFilters : uint
	{
		/// <summary>
		/// Reserved for future use. Should be set to zero (default) if no ticktype is used. 
		/// </summary>
		Default = 0x00,
		/// <summary>
		/// Filter Bids of type OTHER.
		/// </summary>
		Bid = 0x01,
		/// <summary>
		/// Filter Asks of type OTHER.. 
		/// </summary>
		Ask = 0x02,
		/// <summary>
		/// Filter Sales/Trades of type OTHER. 
		/// </summary>
		Trade = 0x04,
		/// <summary>
		/// Filter Settlements of type OTHER. 
		/// </summary>
		Settlement = 0x08,
		/// <summary>
		/// Filter Bid High of type OTHERBID. 
		/// </summary>
		BidHigh  = 0x10,
		/// <summary>
		/// Filter Ask Low of type OTHERASK.
		/// </summary>
		AskLow = 0x20,
	}
}
