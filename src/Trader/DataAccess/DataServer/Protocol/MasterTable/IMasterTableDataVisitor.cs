/*
 * Visitor with one method for contract records and one for commodity records.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable
{
	public interface IMasterTableDataVisitor
	{
		void VisitContractData(IContractData contractData);

		void VisitCommodityData(ICommodityData contractData);
	}
}
