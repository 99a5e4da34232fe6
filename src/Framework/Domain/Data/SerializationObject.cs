using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Framework.Domain.Data {
  /// <summary>
  /// A serializable structure together with the MessageType (and MessageSubtype) it is registered under
  /// with the <see cref="SerializationFactory"/>.
  /// </summary>
  public class SerializationObject : ISerializationObject {
    private readonly MessageType _messageType;
    private readonly byte _messageSubtype;
    private readonly ISerializable _serializationData;

    /// <summary>
    /// Arguments are stored as given without checks. A null serializationData is kept and handed
    /// back unchanged by SerializationData.
    /// </summary>
    public SerializationObject( MessageType messageType, byte messageSubtype, ISerializable serializationData ) {
      _messageType = messageType;
      _messageSubtype = messageSubtype;
      _serializationData = serializationData;
    }

    public MessageType MessageType {
      get { return _messageType; }
    }

    public byte MessageSubtype {
      get { return _messageSubtype; }
    }

    public ISerializable SerializationData {
      get { return _serializationData; }
    }
  }
}
