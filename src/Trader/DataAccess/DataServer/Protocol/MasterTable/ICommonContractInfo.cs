/*
 * Shared contract identity: contract number, commodity index, symbol suffix and invariant id.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable
{
	public interface ICommonContractInfo
	{
		uint ContractNumber { get; }

		int CommodityIndex { get; }

		string SymbolSuffix { get; }

		uint InvariantId { get; }
	}
}
