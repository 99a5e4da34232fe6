/*
 * Brackets a measured span: BeginReport, then either EndReport or CancelReport.
 */
namespace QUAREVIA.Framework.Core.Utility.Diagnostics
{
	public interface IPerformanceMetricReporter
	{
		void BeginReport();

		void EndReport();

		void CancelReport();
	}
}
