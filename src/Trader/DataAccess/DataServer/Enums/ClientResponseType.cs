/*
 * Byte result codes: 0 is OK, and 1–4 report contract or TS lookup and enablement failures.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer.Enums
{
	internal enum ClientResponseType : byte
	{
		OK					= 0x00,
		ContractNotFound	= 0x01,
		ContractNotEnabled	= 0x02,
		TSNotFound			= 0x03,
		TSNotEnabled		= 0x04
	}
}
