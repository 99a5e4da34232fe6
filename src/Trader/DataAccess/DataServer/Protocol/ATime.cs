using System;
using QUAREVIA.Trader.Domain.Instruments.Utility;

namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol
{
	/// <summary>
	/// A data-server time: a date and minutes since its midnight in line time (US Central).
	/// </summary>
	public sealed class ATime
	{
		private ATime(DateTime lineTime)
		{
			LineTime = lineTime;
			// TimeUtc is derived once, from line time, when the object is built.
			TimeUtc = TimeUtility.GetUTC(lineTime);
		}

		/// <summary>
		/// Builds the time <paramref name="minutes"/> minutes after the line-time midnight of <paramref name="date"/>.
		/// </summary>
		public static ATime ConstructFromCST(DateTime date, int minutes)
		{
			// date.Date drops any time of day first. Minutes past 1440 roll into later days, so
			// 1500 gives 01:00 on the next day.
			return new ATime(date.Date.AddMinutes(minutes));
		}

		public DateTime LineTime { get; private set; }

		public DateTime TimeUtc { get; private set; }

		public override string ToString()
		{
			return TimeUtc.ToString("u");
		}
	}
}
