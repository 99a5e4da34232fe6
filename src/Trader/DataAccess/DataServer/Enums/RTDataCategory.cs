/*
 * Three real-time data filter enums: a byte category (None or BBAQuantity), an internal byte
 * on/off flag, and an int request subtype numbered 0–2.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer.Enums
{
	public enum RTDataCategory : byte
	{
		None		= 0x00,
		BBAQuantity	= 0x01
	}

	internal enum RTDataFilterUpdateFlag : byte
	{
		Off	= 0,
		On	= 1
	}

	public enum RTDataRequestSubType
	{
		DataCategorySupportRequest			= 0,
		DataFilterUpdateRequest				= 1,
		DataFilterSynchronizationRequest	= 2
	}
}
