/*
 * Short-sized SecBuf server request codes run from 0x00 to 0x0A. An internal byte flag for DOM
 * book requests sits alongside them, with Subscribe as 1 and Unsubscribe as 0, so the flag fits
 * one byte of a request.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer.Enums
{
	public enum SecBufServerRequestType : short
	{
		SecBuffServerHello	= 0x00,
		LockClient			= 0x01,
		UnLockClient		= 0x02,
		InsertDataInClientQueue	= 0x03,
		ClientBytesQueued		= 0x04,
		Ping					= 0x05,
		ClientFilterListRequest	= 0x06,
		UserUsingFixedPages		= 0x07,
		InjectMetric			= 0x08,
		RTDataUsageListRequest  = 0x09,
		RTDataUsageSupportRequest = 0X0A,
	}
	internal enum DOMBookRequestFlag:byte
	{
		Unsubscribe = 0, //!< Stop receiving messages
		Subscribe   = 1  //!< Start receiving messages
	};
}
