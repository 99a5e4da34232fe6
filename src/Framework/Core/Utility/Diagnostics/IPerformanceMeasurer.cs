/*
 * Hands out an IPerformanceMetricReporter keyed by any Enum metric value.
 */
using System;

namespace QUAREVIA.Framework.Core.Utility.Diagnostics
{
	public interface IPerformanceMeasurer
	{
		IPerformanceMetricReporter GetReporter(Enum performanceMetric);

		void CloseReporters();
	}
}
