/*
 * Requests a list of instruments filtered by prefix, country code and list type, with an action,
 * client info, a chained-response flag and which metadata to return. Serialize writes the fields
 * in a fixed order and pads to a byte boundary before the final metadata selector. Deserialize
 * reads the selector only when bits remain after that boundary. A payload that ends after the flag
 * therefore still decodes, keeping ReturnMetadataFor.Default.
 */
namespace QUAREVIA.Market.Domain.Metadata.Protocol {
  using System;
  using QUAREVIA.Framework.Core.Utility;
  using QUAREVIA.Framework.Domain.Data;
  using QUAREVIA.Framework.Domain.DataContract;
  using Enums;
  using Instrument.Enums;

  public class InstrumentListRequest : ISerializable {
    private string _prefix;
    private string _countryCode;
    private InstrumentListType _instrumentListType;
    private RequestActionType _actionType;
    private bool _sendChainedResponse;
    private Int32 _clientInfo;
    /// <summary>
    /// This initializer supplies the value when the serializer constructor reads a stream with no
    /// selector after the alignment.
    /// </summary>
    private ReturnMetadataFor _returnMetadata = ReturnMetadataFor.Default;

    #region Constructors

    //-----------------------------------------------------------------------
    // main productor
    public InstrumentListRequest(string prefix, string countryCode, InstrumentListType instrumentListType, RequestActionType actionType, Int32 clientInfo, bool sendChainedResponse, ReturnMetadataFor returnMetadata) {
      _prefix = prefix;
      _countryCode = countryCode;
      _instrumentListType = instrumentListType;
      _actionType = actionType;
      _clientInfo = clientInfo;
      _sendChainedResponse = sendChainedResponse;
      _returnMetadata = returnMetadata;
    }

    //-----------------------------------------------------------------------
    // internal constructor use by Serializer
    public InstrumentListRequest(byte version, IBitReader protocolObjectReader) {
      Deserialize(version, protocolObjectReader);
    }
    #endregion
    //=======================================================================
    #region Public Properties

    public string Prefix {
      get { return _prefix; }
    }

    public string CountryCode {
      get { return _countryCode; }
    }

    public InstrumentListType InstrumentListType {
      get { return _instrumentListType; }
    }

    public RequestActionType ActionType {
      get { return _actionType; }
    }

    public Int32 ClientInfo {
      get { return _clientInfo; }
    }

    public bool SendChainedResponse {
      get { return _sendChainedResponse; }
    }

    public ReturnMetadataFor ReturnMetadata {
      get { return _returnMetadata; }
    }
    #endregion

    #region ISerializable Implementation

    //-----------------------------------------------------------------------
    public void Deserialize(byte version, IBitReader protocolObjectReader) {
      _prefix = protocolObjectReader.ReadString();
      _countryCode = protocolObjectReader.ReadString();
      _instrumentListType = (InstrumentListType) protocolObjectReader.ReadByte();
      _actionType = (RequestActionType) protocolObjectReader.ReadByte();
      // Read as a signed var-byte long to match WriteVarByteLong, then narrowed to Int32.
      _clientInfo = (Int32) protocolObjectReader.ReadVarByteLong();
      _sendChainedResponse = protocolObjectReader.ReadBool();
      // Align must mirror the writer's Align, otherwise the AvailableBits check and the selector
      // read start at the wrong bit.
      protocolObjectReader.Align();
      // A stream that ends at the boundary skips the read and leaves the field at its default.
      if (protocolObjectReader.AvailableBits > 0) {
        _returnMetadata = (ReturnMetadataFor) protocolObjectReader.ReadVarByteULong();
      }
    }

    public IBitWriter Serialize(byte version) {
      BitWriter writer = new BitWriter();

      writer.WriteString(_prefix);
      writer.WriteString(_countryCode);
      writer.WriteByte((byte) _instrumentListType);
      writer.WriteByte((byte) _actionType);
      // The Int32 widens to long implicitly for the signed var-byte encoding.
      writer.WriteVarByteLong(_clientInfo);
      writer.WriteBool(_sendChainedResponse);
      // Pads after the single bool so the selector starts byte-aligned, where the reader looks for
      // it.
      writer.Align();
      // The enum is cast to UInt32 and then widened for the unsigned var-byte write, so values
      // that fit in 32 bits round-trip.
      writer.WriteVarByteULong((UInt32) _returnMetadata);

      return writer;
    }

    #endregion

    #region Overriden Object methods

    //-----------------------------------------------------------------------
    public override String ToString() {
      return new ToStringUtility(typeof(InstrumentListRequest))
        .AppendBase(base.ToString())
        .Append("Prefix", _prefix)
        .Append("CountryCode", _countryCode)
        .Append("InstrumentListType", _instrumentListType)
        .Append("ActionType", _actionType)
        .Append("ClientInfo", _clientInfo)
        .Append("SendChainedResponse", _sendChainedResponse)
        .Append("ReturnMetadata", _returnMetadata)
        .ToString();
    }

    //-----------------------------------------------------------------------
    public override Boolean Equals(Object obj) {
      if (ReferenceEquals(this, obj)) { return true; }

      InstrumentListRequest rhs = obj as InstrumentListRequest;
      if (rhs == null) return false;

      // String != compares contents; null differs from "".
      if (_prefix != rhs._prefix) return false;
      if (_countryCode != rhs._countryCode) return false;
      if (_instrumentListType != rhs._instrumentListType) return false;
      if (_actionType != rhs._actionType) return false;
      if (_clientInfo != rhs._clientInfo) return false;
      if (_sendChainedResponse != rhs._sendChainedResponse) return false;
      if (_returnMetadata != rhs._returnMetadata) return false;

      // Reached only when all seven fields match.
      return true;
    }
    #endregion
  }
}
