/*
 * Selects between the data-line source (0) and the SecBuf source (1).
 */
namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter
{
	public enum DataSource
	{
		DataLine = 0,
		SecBuf = 1
	}
}
