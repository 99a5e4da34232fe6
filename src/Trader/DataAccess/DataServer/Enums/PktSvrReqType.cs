/*
 * Sequential uint request codes 0 through 7 for the packet server, from packet range to packet
 * bounds.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer.Enums
{
	public enum PktSvrReqType : uint
	{
		PsReqPacketRange	= 0x00,
		PsReqPacketList		= 0x01,
		PsReqParameters		= 0x02,
		PsReqLogin			= 0x03,
		PsReqPing			= 0x04,
		PsReqPsInfo			= 0x05,
		PsReqCustom			= 0x06,
		PsReqPacketBounds   = 0x07
	}
}
