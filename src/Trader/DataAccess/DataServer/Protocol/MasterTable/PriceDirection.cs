/*
 * Byte codes for price movement: Up 0, Down 1, Flat 2.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable
{
	public enum PriceDirection : byte
	{
		Up = 0,
		Down = 1,
		Flat = 2,
    }
}
