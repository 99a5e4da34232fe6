/*
 * Serializable pairing of a client system ID with one IMetricValue.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Metrics
{
	public interface IClientMetricValue : ISerializable
	{
		int ClientSystemId { get; }
		IMetricValue MetricValue { get; }
	}
}
