/*
 * Byte-backed; Enable is zero and therefore the default value.
 */
namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
	public enum DataUpdateMode : byte
	{
		Enable,
		Disable
	}
}
