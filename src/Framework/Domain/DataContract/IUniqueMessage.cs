/*
 * Settable byte-array key plus a ushort sequence number per message.
 */
namespace QUAREVIA.Framework.Domain.DataContract
{
	public interface IUniqueMessage
	{
		byte[] UniqueKey
		{
			get;
			set;
		}

		ushort PtlNewsSequenceNumber
		{
			get;
			set;
		}
	}
}
