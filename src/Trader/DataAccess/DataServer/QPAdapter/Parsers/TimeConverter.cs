using System;
using QUAREVIA.Trader.Domain.Instruments.Utility;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Parsers
{
	/// <summary>
	/// Converts between UTC and the time of the data line (US Central time), in which the messages give times of day.
	/// </summary>
	internal static class TimeConverter
	{
		/// <summary>
		/// Both directions delegate to TimeUtility, which holds the line time rules.
		/// </summary>
		public static DateTime ConvertUtcToLineTime(DateTime utcTime)
		{
			return TimeUtility.GetLineTime(utcTime);
		}

		public static DateTime ConvertLineTimeToUtc(DateTime lineTime)
		{
			return TimeUtility.GetUTC(lineTime);
		}
	}
}
