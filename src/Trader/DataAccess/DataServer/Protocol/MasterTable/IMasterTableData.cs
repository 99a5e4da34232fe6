/*
 * Root of master-table records; each one accepts an IMasterTableDataVisitor for type dispatch.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable
{
	public interface IMasterTableData
	{
		void AcceptMasterTableDataVisitor(IMasterTableDataVisitor visitor);
	}
}
