/*
 * Runnable component that turns a raw byte buffer into an array of IDataServerData units.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer
{
	using QUAREVIA.Framework.Core.ComponentsContract;
	using Protocol;

	public interface IDataServerParser : IRunnableComponent
	{
		IDataServerData[] ParseData(byte[] data);
	}
}
