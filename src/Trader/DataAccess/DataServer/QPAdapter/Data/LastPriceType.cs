/*
 * Last-price kinds whose codes use only the top two bits of a byte, the 0xC0 mask.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data
{
	public enum LastPriceType : byte
	{
		Trade		= 0x00,
		Bid			= 0x40,		
		Ask			= 0x80,		
		Settlement	= 0xC0	
	}
}
