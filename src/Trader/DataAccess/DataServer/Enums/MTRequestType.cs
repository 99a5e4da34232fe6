/*
 * Master-table request kinds where even codes go by name and odd codes by number.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer.Enums
{
	public enum MTRequestType : byte
	{
		ContractListByName		= 0x00,
		ContractListByNumber	= 0x01,
		CommodityReqByName		= 0x02,
		CommodityReqByNumber	= 0x03,
		OptLeadReqByName		= 0x04,
		OptLeadReqByNumber		= 0x05
	}
}
