/*
 * Single-bit flags combined with OR; None is zero, the default value.
 */
using System;

namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
	[Flags]
	public enum SessionFlags : uint
	{
		None = 0x00,
		IncludeHolidays = 0x01,
		DailyFromIntraday = 0x02,
		AlignToClock = 0x04,
		SymbolDefault = 0x08,
	}
}
