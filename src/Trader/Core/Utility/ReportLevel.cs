/*
 * Three report severities in one byte: Info 0, Warning 1, Error 2.
 */
namespace QUAREVIA.Trader.Core.Utility
{
	public enum ReportLevel : byte
	{
		Info		= 0x00,
		Warning		= 0x01,
		Error		= 0x02,
	}
}
