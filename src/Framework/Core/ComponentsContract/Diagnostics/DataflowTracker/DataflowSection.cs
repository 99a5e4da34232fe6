/*
 * Names the tracked dataflow sections; IDataflowTrackerConfigurator lists them and gives each its
 * own IDataflowProcessor list.
 */
namespace QUAREVIA.Framework.Core.ComponentsContract.Diagnostics.DataflowTracker
{
	public enum DataflowSection
	{
		PortfolioMonitorAxInitialization,
		MonitorSymbolApplying,
		MonitorSymbolBunchApplying,
		MonitorRefresh,
		MonitorDirectXPainting,
		MonitorGdiPainting,
		MonitorSleepingUpdate,
		MonitorAsyncRequestsCompleted,
		OptionWindowModelCommodityApplying,
	}
}
