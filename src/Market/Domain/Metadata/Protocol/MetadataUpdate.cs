/*
 * Wraps one serializable metadata item so it can travel as a message. Serialize hands the item to
 * SerializationFactory and stores the resulting bytes as one counted byte array; Deserialize takes
 * that counted block back from the reader and casts the factory's result to the type parameter.
 * Equality and the text form both defer to the wrapped item, so two updates match exactly when
 * their items do.
 */
namespace QUAREVIA.Market.Domain.Metadata.Protocol {
  using System;
  using QUAREVIA.Framework.Core.Utility;
  using QUAREVIA.Framework.Domain.DataContract;
  using QUAREVIA.Framework.Domain.Data;

  /// <summary>
  /// Update message carrying a new metadata item.
  /// </summary>
  public class MetadataUpdate<Metadata>: ISerializable 
    where Metadata: ISerializable 
  {
    public MetadataUpdate(Metadata newMetadata) {
      _newMetadata = newMetadata;
    }

    /// <summary>
    /// Used for deserialization.
    /// </summary>
    public MetadataUpdate(byte version, IBitReader protocolObjectReader) {
      Deserialize(version, protocolObjectReader);
    }

    public Metadata NewMetadata {
      get {return _newMetadata;}
    }
    
    #region ISerializable Members

    public void Deserialize(byte version, IBitReader reader) {
      // GetCountedReader limits the factory to this item's bytes, so whatever follows in the
      // stream is left for the caller to read.
      ISerializationObject serializationObject = SerializationFactory.DeserializeObject(reader.GetCountedReader());
      // The cast throws InvalidCastException if the stored object is not of the type parameter.
      _newMetadata = (Metadata)serializationObject.SerializationData;
    }

    public IBitWriter Serialize(byte version) {
      BitWriter protocolObjectWriter = new BitWriter();
      ISerializationObject serializationObject = SerializationFactory.NewSerializationObject(_newMetadata);
      IBitWriter metadataWriter = SerializationFactory.SerializeObject(version, serializationObject);
      ((IBitWriter)protocolObjectWriter).WriteCountedByteArray(metadataWriter.Bytes);
      return protocolObjectWriter;
    }
    #endregion  


    /// <summary>
    /// This overriden method executes correct equals comparison of Metadata Updates.
    /// </summary>
    public override bool Equals(object obj) {
      MetadataUpdate<Metadata> metadataUpdate = obj as MetadataUpdate<Metadata>;
      if(metadataUpdate == null)
        return false;

      return _newMetadata.Equals(metadataUpdate._newMetadata);
    }

    /// <summary>
    /// Converts content of this update to string.
    /// </summary>
    public override string ToString() {
      return new ToStringUtility(typeof(MetadataUpdate<Metadata>))
        .Append("Metadata", _newMetadata)
        .ToString();
    }

    private Metadata _newMetadata;
  }
}
