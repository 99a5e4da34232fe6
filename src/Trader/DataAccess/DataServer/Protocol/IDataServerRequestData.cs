/*
 * Outgoing request that serializes itself and carries the token its responses are matched by.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol
{
	using Core.MemoryMapping;

	public interface IDataServerRequestData : IStructureSerializer
	{
		uint Token { get; }
	}
}
