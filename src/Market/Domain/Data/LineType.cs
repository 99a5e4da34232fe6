/*
 * Byte-backed with explicit values; Production is zero and therefore the default.
 */
namespace QUAREVIA.Market.Domain.Data
{
	public enum LineType : byte
	{
		Production = 0,
		ProductionBackup = 1,
		Stage = 2,
		Test = 3
	}
}
