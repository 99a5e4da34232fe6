/*
 * Sentinel values that mark integer, volume and time fields as invalid in contract data.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable
{
	internal static class ContractConstants
	{
		public const uint INVALID_INTEGER = 0x80000000;
		public const int INVALID_VOLUME = 0;
		public const int INVALID_TIME = -1;
		
	}
}
