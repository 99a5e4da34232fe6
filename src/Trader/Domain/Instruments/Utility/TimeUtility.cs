/*
 * Converts times between UTC and line time, which is the Central Standard Time zone looked up once
 * when the class is initialized.
 */
using System;
using TimeZoneInfo = QUAREVIA.Framework.Domain.Data.TimeZoneInfo;

namespace QUAREVIA.Trader.Domain.Instruments.Utility
{
	public static class TimeUtility
	{
	    private const string CENTRAL_STANDARD_TIME_ID = "Central Standard Time";
		private static readonly TimeZoneInfo _lineTimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById( CENTRAL_STANDARD_TIME_ID );

		public static DateTime GetLineTime( DateTime time )
		{
			// Values of any Kind other than UTC are returned unchanged.
			if( time.Kind != DateTimeKind.Utc )
			{
				return time;
			}

			return TimeZoneInfo.ConvertTimeFromUtc( time, _lineTimeZoneInfo );
		}

		public static DateTime GetUTC( DateTime lineTime )
		{
			// Resetting Kind makes the value count as wall-clock line time.
			return TimeZoneInfo.ConvertTimeToUtc( DateTime.SpecifyKind( lineTime, DateTimeKind.Unspecified ),
				_lineTimeZoneInfo );
		}
	}
}
