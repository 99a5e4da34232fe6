/*
 * Byte codes for book entries: Undefined 0, Bid 1, three trade variants 2–4, Ask 5.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer.DoM
{
	public enum DoMBookEntryType : byte
	{
		Undefined = 0x00,
		Bid = 0x01,
		Trade = 0x02,
		Trade_Hit = 0x03,
		Trade_Take = 0x04,
		Ask = 0x05
	}
}
