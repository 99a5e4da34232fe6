namespace QUAREVIA.Framework.Core.ComponentsContract.Diagnostics.DataflowTracker
{
	/// <summary>
	/// Dedicated for the user dataflow tracking
	/// </summary>
	public enum DataflowCheckpoint
	{
		/// <summary>
		/// Values are implicit and follow declaration order, so inserting a member in the middle
		/// renumbers every later one. Add new checkpoints at the end if their numbers are stored or
		/// sent anywhere.
		/// </summary>
		PortfolioMonitorAxCreated,
		PortfolioMonitorAxInitStarted,
		// loading resources phase
		PortfolioMonitorAxInitFinished,
		PortfolioMonitorAxLoadStarted,
		PortfolioMonitorAxLoadFinished,
		// portfolio monitor ax initialization current phase finished when container finished all the required async requests 
		PortfolioMonitorAxInitCompletionStarted,
		PortfolioMonitorAxInitCompletionFinished,

		/// <summary>
		/// Monitor and option window checkpoints come in Started and Finished pairs around one step
		/// each; add new steps as pairs the same way.
		/// </summary>
		MonitorSymbolResolutionStarted,
		MonitorSymbolResolutionFinished,
		MonitorSymbolApplyingStarted,
		MonitorSymbolApplyingFinished,
		MonitorSymbolBunchApplyingStarted,
		MonitorSymbolBunchApplyingFinished,
		MonitorRefreshStarted,
		MonitorRefreshFinished,
		MonitorDirectXPaintStarted,
		MonitorDirectXPaintFinished,
		MonitorGdiPaintStarted,
		MonitorGdiPaintFinished,
		MonitorSleepingUpdateStarted,
		MonitorSleepingUpdateFinished,
		MonitorAsyncRequestsStarted,
		MonitorAsyncRequestsFinished,

		OptionWindowSymbolResolutionStarted,
		OptionWindowSymbolResolutionFinished,
		OptionWindowMonthsRequestStarted,
		OptionWindowMonthsRequestFinished,
		OptionWindowMonthSymbolsRequestStarted,
		OptionWindowMonthSymbolsRequestFinished,
		OptionWindowOptionValueOutputsCreationStarted,
		OptionWindowOptionValueOutputsCreationFinished,
	}
}
