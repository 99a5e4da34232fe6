namespace QUAREVIA.Framework.Core.Utility.Diagnostics
{
	/// <summary>
	/// Counter types for session performance logging.
	/// </summary>
	enum PerformanceMetricCounterType
	{
		/// <summary>
		/// Internal, with implicit values 0, 1 and 2 in declaration order; reordering the members
		/// changes them.
		/// </summary>
		CallsPerSec,
		AvgMicrosecPerCall,
		AvgMicrosecPerCallBase,
	}
}
