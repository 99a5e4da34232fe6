/*
 * Master-table commodity record that exposes its shared commodity info block.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable
{
	public interface ICommodityData : IMasterTableData
	{
		ICommonCommodityInfo CommonCommodityInfo { get; }

	}
}
