/*
 * Last bid, ask and trade prices as ints, plus BATE and a session count.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable
{
	public interface IConcreteContractInfo
	{
		int LastBid { get; }

		int LastAsk { get; }

		int LastTrade { get; }

		BATE Bate { get; }

		int MaxSessions { get; }
	}
}
