/*
 * Byte codes for master-table data kinds, from Unknown 0 to Session 4.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer.Enums
{
	internal enum MTDataType : byte
	{
		Unknown		= 0x00,
		Contract	= 0x01,
		Commodity	= 0x02,
		OptionLd	= 0x03,
		Session		= 0x04
	}
}
