/*
 * Couples a multicaster group ID with its ITimeSeriesData payload.
 */
namespace QUAREVIA.Framework.Domain.DataContract
{
	public interface IParserMessage
	{
		int MulticasterGroupID { get; }
		ITimeSeriesData TimeSeriesData { get; }
	}
}
