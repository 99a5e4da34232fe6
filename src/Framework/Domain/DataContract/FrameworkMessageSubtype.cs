/*
 * Byte codes for framework messages, fitting the byte MessageSubtype of ISerializationObject;
 * values are explicit and skip 7, 8, 15 and 16.
 */
namespace QUAREVIA.Framework.Domain.DataContract
{
	public enum FrameworkMessageSubtype : byte
	{
		TimeRequest = 1,
		TimeResponse = 2,
		MetadataUpdate = 3,
		AdministrativeRequest = 4,
		AdministrativeResponse = 5,
		DetachLoginSession = 6,
		DOMBookRequest = 9,//legacy
		TimeSeriesRequest = 10,
		TimeSeriesResponse = 11,
		SpooledDataRequest = 12,
		SpooledDataResponse = 13,
		RebroadcastComplete = 14,
		Logout = 17,
	}
}
