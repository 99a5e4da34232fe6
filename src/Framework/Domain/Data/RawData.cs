/*
 * Holds a UTC timestamp with a slice of a byte array (RealOffset, RealLength), and writes it to or
 * reads it from a bit stream. Serialize writes the time in a version-dependent encoding, then the
 * same time as 64-bit ticks, then a 32-bit byte count, then the slice. Deserialize reads the
 * fields in that order, and the ticks value is what ends up in UtcDateTime. Ordering goes through
 * TimeSeriesDataComparer and uses the time alone.
 */
using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Framework.Domain.Data {
  public class RawData : ISerializable, ITimeSeriesData, IComparable {
    private byte[] _data;
    public byte[] Data
    {
      get { return _data; }
    }

    private int _realLength;
    public int RealLength
    {
      get { return _realLength; }
    }

    private int _realOffset;
    public int RealOffset
    {
      get { return _realOffset; }
    }

    /// <summary>
    /// The ternary keeps data.Length from being read on a null array before the chained constructor
    /// can reject it with ArgumentNullException; the whole array becomes the slice.
    /// </summary>
    public RawData( DateTime utcDateTime, byte[] data )
      : this( utcDateTime, data, 0, data == null ? 0 : data.Length )
    {
      _utcDateTime = utcDateTime;
      _data = data;
    }

    private DateTime _utcDateTime = QUAREVIAEpoch.INVALID_TIME;

    /// <summary>
    /// Rejects the invalid and latest sentinel times, non-UTC kinds and null data; offset and
    /// length are stored without being checked against the array's size.
    /// </summary>
    public RawData( DateTime utcDateTime, byte[] data, int offset, int length ) {
      if( utcDateTime == QUAREVIAEpoch.INVALID_TIME || utcDateTime == QUAREVIAEpoch.LATEST_TIME )
        throw new ArgumentException( "startDate should be initialized" );
      if( DateTimeKind.Utc != utcDateTime.Kind )
        throw new ArgumentException( "The given time is not in UTC" );
      if( data == null )
        throw new ArgumentNullException( "Can't be null", "unparsedData" );

      _utcDateTime = utcDateTime;
      _data = data;
      _realOffset = offset;
      _realLength = length;
    }

    public RawData(byte serializationVersion, IBitReader reader)
    {
        Deserialize(serializationVersion, reader);
    }

    private static readonly int ARRAY_LENGTH = 32;
    private static readonly int DATE_SIZE = 64;

    /// <summary>
    /// Time is UTC Kind
    /// </summary>
    public DateTime UtcDateTime {
      get { return _utcDateTime; }
      set {
        if( DateTimeKind.Utc != value.Kind )
          throw new ArgumentException( "The given time is not in UTC" );

        _utcDateTime = value;
      }
    }

    #region IComparable Members
    public int CompareTo(object obj)
    {
      return TimeSeriesDataComparer.Compare(this, obj);
    }
    #endregion

    public void Deserialize(byte serializationVersion, IBitReader dataReader) {
      deserializeTime(serializationVersion, dataReader);

      // Overwrites the time that deserializeTime just set, so the 64-bit tick count is the value
      // kept.
      long ticks = (long)dataReader.ReadULong(DATE_SIZE);
      _utcDateTime = TimeUtilities.CreateTime(ticks);
      uint length = dataReader.ReadUInt(ARRAY_LENGTH);
      // Refuses a byte count larger than the whole bytes left in the reader; with 40 bits
      // remaining, at most 5 bytes are allowed.
      QUAREVIAUtils.Verify(
          length <= dataReader.AvailableBits / 8,
          "RawData length {0} exceeds the remaining message data.",
          length
      );
      _realLength = (int)length;
      _data = dataReader.ReadByteArray(_realLength);
      // The freshly read array holds exactly the slice, so the slice starts at zero.
      _realOffset = 0;
    }

    public IBitWriter Serialize( byte serializationVersion ) {
      IBitWriter writer = new BitWriter();
      serializeTime(writer, serializationVersion);

      writer.WriteULong((ulong)_utcDateTime.Ticks, DATE_SIZE);
      writer.WriteUInt((uint)_realLength, ARRAY_LENGTH);
      // Only the slice is written, so a reader gets back an array of RealLength bytes with offset
      // zero.
      writer.WriteByteArray(_data, RealOffset, RealLength);
      return writer;
    }

    public override string ToString() {
      return new ToStringUtility( GetType() )
          .Append( "StartDate", _utcDateTime )
          .Append( "Data", _data )
          .ToString();
    }

    public override bool Equals( object obj ) {
      if( !TimeSeriesDataComparer.AreEqual( this, obj ) )
        return false;

      RawData o = (RawData)obj;

      // Compares the full Data arrays, not just the RealOffset/RealLength slices.
      if( _utcDateTime != o._utcDateTime ||
          !ArrayUtil.ArrayEquals(_data, o.Data))
        return false;

      return true;
    }

    private void deserializeTime(byte serializationVersion, IBitReader dataReader) {
      // Version 0 reads the milliseconds of the day first and then the day count, the same order
      // serializeTime writes them; every other version uses the reader's own date-time format.
      switch (serializationVersion) {
      case 0: {
        TimeSpan time = TimeSpan.FromMilliseconds( dataReader.ReadUInt(QUAREVIAEpoch.TIMEOFDAY_MILLISECONDS_WIDTH));
        _utcDateTime = TimeUtilities.FromDays(dataReader.ReadUInt(QUAREVIAEpoch.DAYS_WIDTH)) + time;
        break;
      }
      case 1:
      case 3:
      default:
          _utcDateTime = dataReader.ReadQUAREVIADateTime();
        break;
      }
    }

    private void serializeTime(IBitWriter writer, uint serializationVersion) {
      switch (serializationVersion) {
      case 0: {
        writer.WriteUInt((uint)_utcDateTime.TimeOfDay.TotalMilliseconds, QUAREVIAEpoch.TIMEOFDAY_MILLISECONDS_WIDTH);
        writer.WriteUInt((uint)TimeUtilities.ToDays(_utcDateTime.Date), QUAREVIAEpoch.DAYS_WIDTH);
        break;
      }
      case 1:
      case 3:
      default:
          writer.WriteQUAREVIADateTime(_utcDateTime);
        break;
      }
    }
  }
}
