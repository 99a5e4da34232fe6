/*
 * Carries one commodity id, a time range and an action type as a binary request for commodity
 * sessions. The constructors and Deserialize both replace an INVALID_TIME start or end with the
 * matching endpoint of the entire range. Both paths also pass the action through verifyActionType
 * before the object is used. Serialize and Deserialize must agree on the field order: commodity
 * id, start, end, action byte.
 */
#region Using Directives
using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
#endregion

namespace QUAREVIA.Market.Domain.Metadata.Protocol {
  /// <summary>
  /// Defines a session metadata request to obtain requested sessions.
  /// </summary>
  public class CommoditySessionMetadataRequest : ISerializable {
    public static readonly DateTime UNDEFINED_DATETIME = QUAREVIAEpoch.INVALID_TIME;
    public static readonly ITimeRange UNDEFINED_RANGE = Framework.Domain.Data.TimeRange.ENTIRE_RANGE;
    //=======================================================================
    #region Private Data Members
    private Int32 _commodityId;
    /// <summary>
    /// Holds endpoints already normalized, so INVALID_TIME is not stored for either endpoint.
    /// </summary>
    private ITimeRange _timeRange;
    private RequestActionType _actionType;
    #endregion
    //=======================================================================
    #region Constructors
    public CommoditySessionMetadataRequest(Int32 commodityId, ITimeRange timeRange, RequestActionType requestActionType) {
      QUAREVIAUtils.VerifyArgumentNotNull(timeRange, "TimeRange");
      verifyActionType(requestActionType);

      _commodityId = commodityId;
      // Writes the replacement endpoints into the range object passed in, and the next lines store
      // that same object, so the caller sees the change.
      if (timeRange.Start == UNDEFINED_DATETIME) {
        timeRange.Start = CommoditySessionMetadataRequest.UNDEFINED_RANGE.Start;
      }
      if (timeRange.End == UNDEFINED_DATETIME) {
        timeRange.End = CommoditySessionMetadataRequest.UNDEFINED_RANGE.End;
      }

      _timeRange = timeRange;
      _actionType = requestActionType;
    }

    /// <summary>
    /// Passes the shared UNDEFINED_RANGE instance; its endpoints are not INVALID_TIME-checked here
    /// beyond the normal constructor path.
    /// </summary>
    public CommoditySessionMetadataRequest(Int32 commodityId, RequestActionType requestActionType) :
      this(commodityId, UNDEFINED_RANGE, requestActionType) {
    }

    //-----------------------------------------------------------------------
    // internal constructor use by Serializer
    public CommoditySessionMetadataRequest(byte version, IBitReader protocolObjectReader) {
      // A bad action byte makes verifyActionType throw here, so construction from a stream fails
      // rather than yielding an invalid request.
      Deserialize(version, protocolObjectReader);
    }
    #endregion
    //=======================================================================
    #region Public Properties
    public Int32 CommodityId {
      get { return _commodityId; }
    }

    public ITimeRange TimeRange {
      get { return _timeRange; }
    }

    public RequestActionType ActionType {
      get { return _actionType; }
    }
    #endregion
    //=======================================================================
    #region ISerializable Implementation

    public void Deserialize(byte version, IBitReader reader) {
      //-----------------------------------------------------------------------
      // read commodity id
      _commodityId = (Int32)reader.ReadVarByteULong();
      // Both endpoints are read before either is normalized, matching the write order in
      // Serialize.
      DateTime start = reader.ReadQUAREVIADateTime();
      DateTime end = reader.ReadQUAREVIADateTime();
      if (start == UNDEFINED_DATETIME) {
        start = UNDEFINED_RANGE.Start;
      }

      if (end == UNDEFINED_DATETIME) {
        end = UNDEFINED_RANGE.End;
      }

      // Builds a fresh TimeRange from the normalized values instead of reusing a reader-owned
      // object.
      _timeRange = new TimeRange(start, end);
      // The action is verified only after all fields are assigned, so a failure leaves this
      // instance partly filled.
      _actionType = ((RequestActionType)reader.ReadByte());
      verifyActionType(_actionType);
    }

    public IBitWriter Serialize(byte version) {
      BitWriter writer = new BitWriter();

      //-----------------------------------------------------------------------
      // write commodity id
      writer.WriteVarByteULong((UInt64)_commodityId);
      // Writes the stored, already normalized endpoints.
      writer.WriteQUAREVIADateTime(_timeRange.Start);
      writer.WriteQUAREVIADateTime(_timeRange.End);
      writer.WriteByte((byte)_actionType);

      return writer;
    }
    #endregion
    //=======================================================================
    #region Overriden Object methods

    public override String ToString() {
      return new ToStringUtility(typeof(CommoditySessionMetadataRequest)).AppendBase(base.ToString())
        .Append("CommodityId", _commodityId).Append("TimeRange", _timeRange)
        .Append("RequestActionType", _actionType).ToString();
    }

    public override Boolean Equals(Object obj) {
      if (ReferenceEquals(this, obj)) { return true; }
      CommoditySessionMetadataRequest rhs = obj as CommoditySessionMetadataRequest;
      // Object.Equals handles a null range on either side before delegating to the range's own
      // Equals.
      return rhs != null && _commodityId == rhs._commodityId && Object.Equals(_timeRange, rhs.TimeRange) && _actionType == rhs._actionType;
    }
    #endregion

    /// <summary>
    /// Rejects Unknown and any value with both the subscribe and unsubscribe flags set; other flag
    /// combinations, including either flag alone, pass.
    /// </summary>
    private static void verifyActionType(RequestActionType actionType) {
      QUAREVIAUtils.VerifyArgument((!(actionType.HasFlag(RequestActionType.SubscribeToMetadataUpdate) && actionType.HasFlag(RequestActionType.UnSubscribeFromMetadataUpdate))) && actionType != RequestActionType.Unknown, "Invalid request action {0}", actionType);
    }
  }
}
