namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
	/// <summary>
	/// Bitmask for Disabled Decimal Position Recalc
	/// </summary>
	public enum RecalculationModeCode : byte
	{
		/// <summary>
		/// Byte-backed codes 0 to 3. NoUpdates is 0 and is the default.
		/// </summary>
		NoUpdates = 0,
		EveryTick = 1,
		EndOfBar = 2,
		EndOfBarAndPeriod = 3
	}
}
