namespace QUAREVIA.Market.Domain.Metadata.Sessions {
  using System;

  using QUAREVIA.Framework.Core.Utility;
  using QUAREVIA.Framework.Domain.Data;
  using QUAREVIA.Framework.Domain.DataContract;

  /// <summary>
  /// Per-weekday settings of a session group. Clear times are stored as offsets from the start of
  /// the trading day this Dow denotes, so they can be negative.
  /// </summary>
  public class SessionGroupDow : ISerializable,IAssignable, ICloneable {
    private Int32 _sessionGroupDowId;
    private DayOfWeek _dow;
    private int _sessionGroupId;
    private Boolean _isDataClearDay;
    private TimeSpan _dataClearTimeSpan;
    private bool _isVOIClearDay;
    private TimeSpan _voiClearTimeSpan;
    private bool _isActiveDay;

    /// <summary>
    /// dataClearDow/dataClearTime and voiClearDow/voiClearTime are required only when the matching
    /// flag is set. Otherwise they are ignored and that span stays zero.
    /// </summary>
    public SessionGroupDow(int sessionGroupDowId, int sessionGroupId, DayOfWeek dow, Boolean isDataClearDay, bool isActiveDay, TimeSpan? dataClearTime, DayOfWeek? dataClearDow
      , Boolean isVOIClearDay, TimeSpan? voiClearTime, DayOfWeek? voiClearDow) {
      _sessionGroupDowId = sessionGroupDowId;
      _sessionGroupId = sessionGroupId;
      _dow = dow;
      _isActiveDay = isActiveDay;
      _isDataClearDay = isDataClearDay;
      _isVOIClearDay = isVOIClearDay;
      // Rejects values cast above Saturday (6).
      QUAREVIAUtils.Verify(dow <= DayOfWeek.Saturday, "DOW more than Saturday: DOW {0}", dow);
      if (_isDataClearDay) {
        QUAREVIAUtils.Verify(dataClearDow.HasValue && dataClearTime.HasValue, "dataClear should be configured: dataClearDow{0}, dataClearTime{1}", dataClearDow, dataClearTime);
        // Days from the helper plus the time of day in whole minutes, with seconds dropped.
        // TimeSpan adds the parts together, so an offset of -1 day with a time of 17:30 gives
        // -6:30.
        _dataClearTimeSpan = new TimeSpan(SessionDescriptorUtility.CalcOpenDayOffsetFromTradingDay(dataClearDow.Value, dow), 0, (int)dataClearTime.Value.TotalMinutes, 0);
      }
      if (_isVOIClearDay) {
        QUAREVIAUtils.Verify(voiClearDow.HasValue && voiClearTime.HasValue, "voiClear should be configured: voiClearDow{0}, voiClearTime{1}", voiClearDow, voiClearTime);
        _voiClearTimeSpan = new TimeSpan(SessionDescriptorUtility.CalcOpenDayOffsetFromTradingDay(voiClearDow.Value, dow), 0, (int)voiClearTime.Value.TotalMinutes, 0);
      }
    }

    /// <summary>
    /// Takes already computed offsets and does no conversion or clear checks. Clone depends on this
    /// to copy the stored spans unchanged.
    /// </summary>
    public SessionGroupDow(int sessionGroupDowId, int sessionGroupId, DayOfWeek dow, Boolean isDataClearDay, bool isActiveDay, TimeSpan dataClearTime,
      Boolean isVOIClearDay, TimeSpan voiClearTime) {
      _sessionGroupDowId = sessionGroupDowId;
      _sessionGroupId = sessionGroupId;
      _dow = dow;
      QUAREVIAUtils.Verify(dow <= DayOfWeek.Saturday, "DOW more than Saturday: DOW {0}", dow);
      _isDataClearDay = isDataClearDay;
      _isActiveDay = isActiveDay;
      _isVOIClearDay = isVOIClearDay;

      _dataClearTimeSpan = dataClearTime;
      _voiClearTimeSpan = voiClearTime;
    }

    /// <summary>
    /// internal constructor use by Serializer
    /// </summary>
    public SessionGroupDow(byte version, IBitReader reader) {
      Deserialize(version, reader);
    }

    /// <summary>
    /// Provides ability to set/get identifier of session group this definition belongs to.
    /// </summary>
    public int SessionGroupId {
      get { return _sessionGroupId; }
      set { _sessionGroupId = value; }
    }

    /// <summary>
    /// Returns a unique identifier of this object.
    /// </summary>
    public Int32 SessionGroupDowId {
      get { return _sessionGroupDowId; }
    }

    /// <summary>
    /// Returns the day of week delta relative to trading day. Number from range 0 (Sunday)
    /// to 6 (Saturday)
    /// </summary>
    public DayOfWeek Dow {
      get { return _dow; }
    }

    /// <summary>
    /// flag to determine of current day should be excluded from holidays
    /// </summary>
    public bool IsActiveDay {
      get { return _isActiveDay; }
    }

    /// <summary>
    /// Returns the true if the current weekday represents the date on which the data
    /// clear has been performed
    /// </summary>
    public Boolean IsDataClearDay {
      get { return _isDataClearDay; }
    }

    /// <summary>
    /// Returns the timespan representing the time when data clear takes place relative to the day in SessionGroupDow
    /// </summary>
    public TimeSpan DataClearTimeSpan {
      get { return _dataClearTimeSpan; }
    }

    /// <summary>
    /// Returns the true if the current weekday represents the date on which the VOI
    /// clear has been performed
    /// </summary>
    public Boolean IsVOIClearDay {
      get { return _isVOIClearDay; }
    }

    /// <summary>
    /// Returns the timespan representing the time when VOI clear takes place relative to the day in SessionGroupDow
    /// </summary>
    public TimeSpan VoiClearTimeSpan {
      get { return _voiClearTimeSpan; }
    }

    #region ISerializable Members
    /// <summary>
    /// SessionGroupId is not written, so a deserialized instance holds whatever value it had before
    /// until the property is set.
    /// </summary>
    public IBitWriter Serialize(byte version) {
      //
      // write SessionGroupDowId
      //
      BitWriter writer = new BitWriter();
      writer.WriteVarByteULong((UInt64)_sessionGroupDowId);

      //
      // write dow
      //
      writer.WriteByte((byte)_dow);

      // Signed encoding is needed because offsets can be negative. Only whole seconds are kept.
      writer.WriteVarByteLong((Int64)(_dataClearTimeSpan.TotalSeconds));
      writer.WriteVarByteLong((Int64)(_voiClearTimeSpan.TotalSeconds));
      // Each group of flags starts on a byte boundary so that Deserialize can tell whether it is
      // present.
      writer.Align();
      writer.WriteBool(_isDataClearDay);
      writer.WriteBool(_isVOIClearDay);
      writer.Align();
      writer.WriteBool(_isActiveDay);
      return writer;
    }

    public void Deserialize(byte version, IBitReader reader) {
      //
      // read SessionGroupDowId
      //
      _sessionGroupDowId = (Int32) reader.ReadVarByteULong();

      //
      // read dow
      //
      _dow = (DayOfWeek) reader.ReadByte();

      _dataClearTimeSpan = TimeSpan.FromSeconds(reader.ReadVarByteLong());
      _voiClearTimeSpan = TimeSpan.FromSeconds(reader.ReadVarByteLong());

      reader.Align();
      // Shorter payloads without these flags are accepted. The missing flags keep their current
      // value, which is false on a new instance.
      if (reader.AvailableBits > 0) {
        _isDataClearDay = reader.ReadBool();
        _isVOIClearDay = reader.ReadBool();
      }
      reader.Align();
      if (reader.AvailableBits > 0) {
        _isActiveDay = reader.ReadBool();
      }
    }

    #endregion
    #region IAssignable

    public virtual void Assign(object obj) {
      var newObj = obj as SessionGroupDow;
      QUAREVIAUtils.VerifyArgument(newObj != null, "Specified object is not a SessionGroupDOW ");
      assign(newObj);
    }

    private void assign(SessionGroupDow obj) {
      // Only an object with the same SessionGroupDowId can be assigned; every other field is
      // copied.
      QUAREVIAUtils.VerifyArgument(_sessionGroupDowId == obj.SessionGroupDowId,
                              "Assigned sessionGroupDow  has different sessionGroupDowId  ({0}) than assignable ({1}).", obj.SessionGroupDowId, _sessionGroupDowId);
      _sessionGroupId = obj._sessionGroupId;
      _dow = obj._dow;
      _isActiveDay = obj._isActiveDay;
      _isDataClearDay = obj._isDataClearDay;
      _dataClearTimeSpan = obj._dataClearTimeSpan;
      _isVOIClearDay = obj._isVOIClearDay;
      _voiClearTimeSpan = obj._voiClearTimeSpan;
    }

    #endregion
    #region ICloneable
    /// <summary>
    /// Uses the offset constructor so the stored spans are copied without recomputation.
    /// </summary>
    public object Clone() {
      return new SessionGroupDow(_sessionGroupDowId, _sessionGroupId, _dow, _isDataClearDay, _isActiveDay, _dataClearTimeSpan, _isVOIClearDay, _voiClearTimeSpan);
    }

    #endregion

    public override String ToString() {
      ToStringUtility utility = new ToStringUtility(typeof(SessionGroupDow));
      utility.Append("sessionGroupDowID", _sessionGroupDowId).Append(
                    "SessionGroupId", _sessionGroupId).Append(
                    "Dow", _dow).Append(
                    "IsActiveDay", _isActiveDay).Append(
                    "IsDataClearDay", _isDataClearDay).Append(
                    "DataClearTimeSpan", _dataClearTimeSpan).Append(
                    "IsVOIClearDay", _isVOIClearDay).Append(
                    "VOIClearTimeSpan", _voiClearTimeSpan);
      return utility.ToString();
    }

    public override Boolean Equals(Object obj) {
      if (ReferenceEquals(this, obj)) {
        return true;
      }

      var rhs = obj as SessionGroupDow;
      return rhs != null &&
             _sessionGroupDowId == rhs._sessionGroupDowId &&
             _sessionGroupId == rhs._sessionGroupId &&
             _dow == rhs._dow &&
             _isActiveDay == rhs._isActiveDay &&
             _isDataClearDay == rhs._isDataClearDay &&
             _dataClearTimeSpan == rhs._dataClearTimeSpan &&
             _isVOIClearDay == rhs._isVOIClearDay &&
             _voiClearTimeSpan == rhs._voiClearTimeSpan;
    }
  }

  //=========================================================================
  /// <summary>
  /// Defines a pair of instrument session and holiday
  /// </summary>
  public sealed class SessionHoliday : ICloneable, IAssignable {
    //=======================================================================
    // Private Data Members
    private Int32 _sessionId;
    private Int32 _holidayId;
    //=======================================================================
    // Constructors
    /// <summary>
    /// Constructor from holiday id and session id
    /// </summary>
    public SessionHoliday(Int32 holidayId, Int32 sessionId) {
      _holidayId = holidayId;
      _sessionId = sessionId;
    }

    //=======================================================================
    // Public Properties
    /// <summary>
    /// Returns holiday's id
    /// </summary>
    public Int32 HolidayId {
      get { return _holidayId; }
    }

    /// <summary>
    /// Returns session's id
    /// </summary>
    public Int32 SessionId {
      get { return _sessionId; }
    }

    //=======================================================================
    // IAssignable Implementation
    /// <summary>
    /// Assigns object's properties from another
    /// </summary>
    public void Assign(object obj) {
      SessionHoliday another = obj as SessionHoliday;
      QUAREVIAUtils.VerifyArgument(another != null, "Specified object is not a SessionHoliday");
      _sessionId = another._sessionId;
      _holidayId = another._holidayId;
    }

    //-----------------------------------------------------------------------
    // ICloneable Implementation
    /// <summary>
    /// Clones this instance
    /// </summary>
    public object Clone() {
      return new SessionHoliday(_holidayId, _sessionId);
    }

    /// <summary>
    /// Provides string representation of the object
    /// </summary>
    public override string ToString() {
      ToStringUtility toStringUtility = new ToStringUtility(typeof(SessionHoliday));
      toStringUtility.Append("HolidayId", _holidayId);
      toStringUtility.Append("SessionId", _sessionId);
      return toStringUtility.ToString();
    }

    /// <summary>
    /// Compares this object with another object instance
    /// </summary>
    /// <param name="obj">Object for comparison with this session holiday</param>
    /// <returns>Boolean result if the object is equal to this one</returns>
    public override bool Equals(Object obj) {
      if (ReferenceEquals(this, obj))
        return true;
      SessionHoliday rhs = obj as SessionHoliday;
      return rhs != null && _holidayId == rhs._holidayId && _sessionId == rhs._sessionId;
    }
  }
}
