/*
 * Returns a dialect's user-interface payload together with its code and revision. The same object
 * can be built directly or read from a bit stream. The wire order is code byte, revision string,
 * then a length-counted byte array. Equals compares all three values.
 */
namespace QUAREVIA.Market.Domain.Metadata.Protocol {
  using System;
  using QUAREVIA.Framework.Core.Utility;
  using QUAREVIA.Framework.Domain.Data;
  using QUAREVIA.Framework.Domain.DataContract;
  /// <summary>
  /// Defines a dialect UI response the client can use to get UI representation for dialect
  /// </summary>
  public sealed class DialectUserInterfaceResponse : XmlSerializableResponseBase, ISerializable {
    private byte _dialectCode;
    private string _revision;
    private byte[] _dialectUserInterfaceData;

    public DialectUserInterfaceResponse(byte dialectCode, string revision, byte[] dialectUserInterfaceData) {
      _dialectCode = dialectCode;
      _revision = revision;
      // A null payload becomes an empty array, so Serialize and Equals never receive a null array
      // from this constructor.
      _dialectUserInterfaceData = dialectUserInterfaceData ?? new byte[0];
    }

    //-----------------------------------------------------------------------
    // internal constructor use by Serializer
    public DialectUserInterfaceResponse(byte version, IBitReader bitReader) {
      Deserialize(version, bitReader);
    }

    #region Public Properties

    public byte DialectCode {
      get { return _dialectCode; }
    }

    public string Revision {
      get { return _revision; }
    }

    /// <summary>
    /// Returns the stored array itself, so a caller that changes its elements changes this response
    /// and its later serialized form.
    /// </summary>
    public byte[] DialectUserInterfaceData {
      get { return _dialectUserInterfaceData; }
    }

    #endregion
    #region ISerializable Implementation

    public void Deserialize(byte version, IBitReader protocolObjectReader) {
      _dialectCode = protocolObjectReader.ReadByte();
      _revision = protocolObjectReader.ReadString();
      // The counted array is read last, matching Serialize.
      _dialectUserInterfaceData = protocolObjectReader.ReadCountedByteArray();
    }

    public IBitWriter Serialize(byte version) {
      BitWriter writer = new BitWriter();

      writer.WriteByte(_dialectCode);
      // A null revision is written as an empty string and reads back as "".
      writer.WriteString(_revision ?? string.Empty);
      writer.WriteCountedByteArray(_dialectUserInterfaceData);

      return writer;
    }

    #endregion
    #region Overriden Object methods

    public override string ToString() {
      return new ToStringUtility(typeof(DialectUserInterfaceResponse)).AppendBase(
          base.ToString()).Append("DialectCode", DialectCode).Append("Revision", Revision).Append(
          "DialectUserInterfaceData", DialectUserInterfaceData).ToString();
    }

    public override Boolean Equals(Object obj) {
      if (ReferenceEquals(this, obj)) { return true; }
      DialectUserInterfaceResponse rhs = obj as DialectUserInterfaceResponse;
      // The revision check uses string content equality, and the payload arrays go through
      // ArrayUtil.ListEquals.
      return rhs != null && _dialectCode == rhs._dialectCode && _revision == rhs._revision && ArrayUtil.ListEquals(_dialectUserInterfaceData, rhs._dialectUserInterfaceData);
    }
    #endregion
  }
}
