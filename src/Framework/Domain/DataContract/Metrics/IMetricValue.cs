/*
 * A timestamped, serializable metric reading whose numbers are grouped by AggregatorType,
 * optionally under string keys.
 */
using System;
using System.Collections.Generic;

namespace QUAREVIA.Framework.Domain.DataContract.Metrics
{
	public interface IMetricValue : ISerializable, IComparable, ITimeSeriesData
	{
		int MetricId { get; }
		double this[AggregatorType aggregator] { get; }
		/// <summary>
		/// Valid keys for this indexer come from GetAggregatorKeys.
		/// </summary>
		double this[AggregatorType aggregator, string key] { get; }
		ICollection<string> GetAggregatorKeys(AggregatorType aggregator);
		ICollection<AggregatorType> GetAggregatorTypes();
		IDictionary<AggregatorType, AggregatorData> Data { get; }
	}
}
