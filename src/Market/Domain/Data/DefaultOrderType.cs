namespace QUAREVIA.Market.Domain.Data
{
	/// <summary>
	/// Limit is 0, so an unset value selects Limit.
	/// </summary>
	public enum DefaultOrderType
	{
		// value order must match the order used in the TickTool enum in TTModuleForService.cpp
		Limit = 0,
		Stop = 1,
		SweepLimit = 2
	}
}
