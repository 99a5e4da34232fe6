/*
 * Two packed (Pack = 1, no padding) commodity header layouts: the 2005 form takes 2+2+2 = 6 bytes,
 * and the 2013 form widens number and exchange id to 4+2+4 = 10 bytes.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable
{
	using System.Runtime.InteropServices;

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct CommonCommodityInfoHeader2005
	{
		public ushort CommodityNumber;
		public short Type;
		public short ExchangeId;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct CommonCommodityInfoHeader2013
	{
		public uint CommodityNumber;
		public short Type;
		public int ExchangeId;
	}
}
