namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
	/// <summary>
	/// Cover min - yearly intervals. 
	/// </summary>
	public enum TimeIntervalCode : byte
	{
		/// <summary>
		/// Values rise with interval length, from Minutely at 0 to Yearly at 6.
		/// </summary>
		Minutely = 0,
		Daily = 1,
		Weekly = 2,
		Monthly = 3,
		Quarterly = 4,
		Semiannual = 5,
		Yearly = 6,
	}
}
