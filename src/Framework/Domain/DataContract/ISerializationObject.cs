/*
 * Message type, byte subtype and the ISerializable payload to write.
 */
namespace QUAREVIA.Framework.Domain.DataContract
{
	public interface ISerializationObject
	{
		MessageType MessageType {get;}
		byte MessageSubtype { get;}
		ISerializable SerializationData { get; }
	}
}
