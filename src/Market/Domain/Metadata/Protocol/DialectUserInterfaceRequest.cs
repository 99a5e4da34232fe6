/*
 * Asks for a dialect's user-interface data by dialect code and revision string. Serialize writes
 * the code byte, then the revision as a string; Deserialize reads them back in that order. Equals
 * compares both values.
 */
namespace QUAREVIA.Market.Domain.Metadata.Protocol {
  using System;
  using QUAREVIA.Framework.Domain.Data;
  using QUAREVIA.Framework.Domain.DataContract;

  /// <summary>
  /// Defines a dialect UI request for client to obtain dialect given by dialect code 
  /// </summary>
  public sealed class DialectUserInterfaceRequest : ISerializable {
    private byte _dialectCode;
    private string _revision;

    /// <summary>
    /// The revision is stored as given and may be null.
    /// </summary>
    public DialectUserInterfaceRequest(byte dialectCode, string revision) {
      _dialectCode = dialectCode;
      _revision = revision;
    }

    //-----------------------------------------------------------------------
    // internal constructor use by Serializer
    public DialectUserInterfaceRequest(byte version, IBitReader protocolObjectReader) {
      Deserialize(version, protocolObjectReader);
    }

    #region Public Properties

    public byte DialectCode {
      get { return _dialectCode; }
    }

    public string Revision {
      get { return _revision; }
    }
    #endregion
    #region ISerializable Implementation

    //-----------------------------------------------------------------------
    public void Deserialize(byte version, IBitReader protocolObjectReader) {
      _dialectCode = protocolObjectReader.ReadByte();
      // Must follow the code byte, since Serialize writes the revision second.
      _revision = protocolObjectReader.ReadString();
    }

    public IBitWriter Serialize(byte version) {
      BitWriter writer = new BitWriter();

      writer.WriteByte(_dialectCode);
      // A null revision goes out as an empty string, so after a round trip it reads back as "" and
      // no longer equals the null-revision original under Equals.
      writer.WriteString(_revision ?? string.Empty);

      return writer;
    }

    #endregion
    #region Overriden Object methods

    public override String ToString() {
      return new ToStringUtility(typeof(DialectUserInterfaceRequest))
        .AppendBase(base.ToString()).Append("DialectCode", DialectCode).Append("Revision", Revision).ToString();
    }

    public override Boolean Equals(Object obj) {
      if (ReferenceEquals(this, obj)) { return true; }
      DialectUserInterfaceRequest rhs = obj as DialectUserInterfaceRequest;
      // String == compares contents, and null equals only null.
      return rhs != null && DialectCode == rhs.DialectCode && Revision == rhs.Revision;
    }
    #endregion
  }
}
