/*
 * Sends a request for instrument business types whose only content is an action type, encoded as
 * one byte.
 */
namespace QUAREVIA.Market.Domain.Metadata.Protocol {
  using System;
  using QUAREVIA.Framework.Domain.Data;
  using QUAREVIA.Framework.Domain.DataContract;

  /// <summary>
  /// Equality depends only on the action type.
  /// </summary>
  public class InstrumentBusinessTypeRequest : ISerializable {
    private RequestActionType _actionType;

    //-----------------------------------------------------------------------
    // constructor
    public InstrumentBusinessTypeRequest(RequestActionType actionType) {
      _actionType = actionType;
    }
    
    //-----------------------------------------------------------------------
    // internal constructor use by Serializer
    public InstrumentBusinessTypeRequest(byte version, IBitReader protocolObjectReader) {
      Deserialize(version, protocolObjectReader);
    }

    #region Public Properties

    public RequestActionType ActionType {
      get { return _actionType; }
    }
    #endregion

    #region ISerializable Implementation

    //-----------------------------------------------------------------------
    public void Deserialize(byte version, IBitReader protocolObjectReader) {
      // The byte is cast straight to the enum with no range or flag check.
      _actionType = (RequestActionType) protocolObjectReader.ReadByte();
    }

    public IBitWriter Serialize(byte version) {
      BitWriter writer = new BitWriter();
      // The whole payload is this single byte.
      writer.WriteByte((byte) _actionType);

      return writer;
    }

    #endregion

    #region Overriden Object methods
    public override string ToString() {
      // Unlike the other requests, it does not append base.ToString(), so the output shows only
      // the action.
      return new ToStringUtility(typeof (InstrumentBusinessTypeRequest))
             .Append("ActionType", _actionType)
             .ToString();
    }

    public override bool Equals(Object obj) {
      if (ReferenceEquals(this, obj)) {
        return true;
      }

      var rhs = obj as InstrumentBusinessTypeRequest;
      return rhs != null && _actionType == rhs._actionType;
    }
    #endregion
  }
}
