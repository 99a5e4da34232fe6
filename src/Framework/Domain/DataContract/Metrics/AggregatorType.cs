namespace QUAREVIA.Framework.Domain.DataContract.Metrics
{
	/// <summary>
	/// Aggregators are stored in MV units. Maxs, Mins, Counts, Medians are <c>currently</c> just 1
	/// because MSM now aggregates all data and Metric Server only stores the result.
	/// Median aggregated by Metric Server.
	/// </summary>
	public enum AggregatorType : byte
	{
		/// <summary>
		/// most recent value
		/// </summary>
		ValueCurrent = 0,

		/// <summary>
		/// sum of ValueSum/ValueCount - calculated in MV
		/// </summary>
		ValueAverage = 1,

		/// <summary>
		/// number of values aggregated 
		/// </summary>
		ValueCount = 2,

		/// <summary>
		/// maximum value aggregated
		/// </summary>
		ValueMax = 3,

		/// <summary>
		/// minimum value aggregated
		/// </summary>
		ValueMin = 4,

		/// <summary>
		/// sum of values aggregated
		/// </summary>
		ValueSum = 5,

		/// <summary>
		/// Values are explicit bytes from 0 to 7. The average follows from two other aggregators,
		/// for example a ValueSum of 30 and a ValueCount of 4 give a ValueAverage of 7.5.
		/// </summary>
		ValueText = 6,

		/// <summary>
		/// a median value
		/// </summary>
		ValueMedian = 7
	}
}
