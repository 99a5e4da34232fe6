/*
 * Option contract detail that exposes only its OptionBatTime value.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable
{
	public interface IOptionContractInfo
	{
		OptionBatTime OptionBatTime { get; }
	}
}
