using System;
using System.Collections.Generic;

namespace QUAREVIA.Framework.Domain.DataContract.Metrics
{
	/// <summary>
	/// Values of one aggregator of a metric: the aggregated value and the values aggregated per key.
	/// </summary>
	[Serializable]
	public sealed class AggregatorData
	{
		/// <summary>
		/// KeyedValues is created here and has a private setter, so after construction it is not
		/// null; entries are changed in place.
		/// </summary>
		public AggregatorData()
		{
			KeyedValues = new Dictionary<string, double>();
		}

		public double Value { get; set; }

		public IDictionary<string, double> KeyedValues { get; private set; }
	}
}
