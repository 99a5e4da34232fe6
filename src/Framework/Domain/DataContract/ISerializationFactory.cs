using System;

using QUAREVIA.Framework.Domain.DataContract.Communication;

namespace QUAREVIA.Framework.Domain.DataContract
{
	/// <summary>
	/// Creates object and serializes them
	/// </summary>
	public interface ISerializationFactory
	{
		/// <summary>
		/// QUAREVIA - 1
		/// </summary>
		QUAREVIA.Framework.Domain.DataContract.Communication.PayloadDataType PayloadDataType { get;}

		/// <summary>
		/// QUAREVIA - ITCPCMessagePacket or ITcpServPacket
		/// </summary>
		Type BaseObjectType{ get;}
        
		/// <summary>
		/// Serialization of the ITcpServPacket object (ICSBitWriter instance)
		/// into byte array with prepared header.
		/// Implementation should create new instances of each class which passed in the interface.
		/// </summary>
		byte[] Serialize(byte serializationVersion, object message);

		/// <summary>
		/// Gets result message packet into byte array and prepare it for deserialization - 
		/// splitting into bit arry, processing the header and so on.
		/// Can distinguish different classes and CSP and other serializers
		/// </summary>
		/// <remarks>
		/// Must throw the exception if message cannot be deserialized
		/// </remarks>
		object Deserialize(byte[] packet);
	}
}
