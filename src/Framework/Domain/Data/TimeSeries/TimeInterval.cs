using System;
using System.Xml.Serialization;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
    /// <summary>
    /// Time interval frequency spread of Time Series Data.
    /// </summary>
    public class TimeInterval : ISerializable
    {
        #region constants
        /// <summary>
        /// Written as the first byte of every Serialize output. Deserialize also accepts version 0.
        /// </summary>
        private const int SERIALIZATION_VERSION = 1;

        /// <summary>
        /// Non-minutely intervals are shared instances with a count of 1. Minutely builds a new
        /// instance on every call, so compare intervals with Equals, not by reference.
        /// </summary>
        private static readonly TimeInterval _daily = new TimeInterval(TimeIntervalCode.Daily);
        private static readonly TimeInterval _weekly = new TimeInterval(TimeIntervalCode.Weekly);
        private static readonly TimeInterval _monthly = new TimeInterval(TimeIntervalCode.Monthly);
        private static readonly TimeInterval _quarterly = new TimeInterval(TimeIntervalCode.Quarterly);
        private static readonly TimeInterval _semiannual = new TimeInterval(TimeIntervalCode.Semiannual);
        private static readonly TimeInterval _yearly = new TimeInterval(TimeIntervalCode.Yearly);
        #endregion

        /// <summary>
        /// _interval is the display name: the minute count for Minutely, e.g. "15", and the enum
        /// name otherwise, e.g. "Daily".
        /// </summary>
        private uint _numberOfIntervals;
        private string _interval;
        private TimeIntervalCode _code;


        /// <summary>
        /// Time Interval kind.
        /// </summary>
        public TimeIntervalCode Code
        {
            get { return _code; }
        }

        /// <summary>
        /// Number of intervals per single period.
        /// </summary>
        public uint NumberOfIntervals
        {
            get { return _numberOfIntervals; }
        }

        #region Constructors
        /// <summary>
        /// TimeInterval(byte serializationVersion, IBitReader reader) request constructor
        /// </summary>
        public TimeInterval(byte serializationVersion, IBitReader reader)
        {
            serializationVersion.VerifyArgumentNotNull("serializationVersion");
            reader.VerifyArgumentNotNull("reader");

            // The version byte is read from the reader itself, so the reader must be positioned at
            // that byte.
            Deserialize(serializationVersion, reader);
        }

        /// <summary>
        /// TimeInterval(TimeIntervalCode code) short constructor
        /// </summary>
        protected TimeInterval(TimeIntervalCode code)
            : this(getNameByTimeIntervalCode(code, 1), code, 1)
        {
        }

        /// <summary>
        /// TimeInterval(string interval, TimeIntervalCode code, uint numberOfIntervals) long constructor
        /// </summary>
        protected TimeInterval(string interval, TimeIntervalCode code, uint numberOfIntervals)
        {
            _interval = interval;
            _code = code;
            _numberOfIntervals = numberOfIntervals;
        }
        #endregion Constructors
        /// <summary>
        /// Creates TimeInterval specification.
        /// </summary>
        /// <param name="code">Time interval frequency.</param>
        /// <returns>Time interval object.</returns>
        public static TimeInterval GetTimeInterval(TimeIntervalCode code)
        {
            switch(code)
            {
                case TimeIntervalCode.Daily:
                    return _daily;
                case TimeIntervalCode.Monthly:
                    return _monthly;
                case TimeIntervalCode.Quarterly:
                    return _quarterly;
                case TimeIntervalCode.Semiannual:
                    return _semiannual;
                case TimeIntervalCode.Weekly:
                    return _weekly;
                case TimeIntervalCode.Yearly:
                    return _yearly;
                case TimeIntervalCode.Minutely:
                    // A Minutely interval built from a code alone is one minute long and a new
                    // instance each time.
                    return new TimeInterval(
                        getNameByTimeIntervalCode(TimeIntervalCode.Minutely, 1), TimeIntervalCode.Minutely, 1);
                default:
                    throw new ArgumentException("Unknown TimeIntervalCode");
            }
        }

        /// <summary>
        /// Creates Minutely TimeInterval specification with specified number of intervals.
        /// </summary>
        /// <param name="minutes">Number of intervals (must be from 1 to 1439).</param>
        /// <returns>Minutely Time Interval</returns>
        public static TimeInterval Minutely(uint minutes)
        {
            // 1439 is one minute short of a full day (24 * 60 = 1440).
            QUAREVIAUtils.VerifyArgument(minutes >= 1 && minutes <= 1439,
                "The number of minutes in a period should be within the range [1, 1439].");

            return new TimeInterval(
                getNameByTimeIntervalCode(TimeIntervalCode.Minutely, minutes), TimeIntervalCode.Minutely, minutes);
        }

        /// <summary>
        /// Gets daily time interval.
        /// </summary>
        /// <returns>Daily time interval.</returns>
        public static TimeInterval Daily()
        {
            return _daily;
        }

        /// <summary>
        /// Gets weekly time interval.
        /// </summary>
        /// <returns>Weekly time interval.</returns>
        public static TimeInterval Weekly()
        {
            return _weekly;
        }

        /// <summary>
        /// Gets monthly time interval.
        /// </summary>
        /// <returns>Monthly time interval.</returns>
        public static TimeInterval Monthly()
        {
            return _monthly;
        }

        /// <summary>
        /// Gets quarterly time interval.
        /// </summary>
        /// <returns>Quarterly time interval.</returns>
        public static TimeInterval Quarterly()
        {
            return _quarterly;
        }

        /// <summary>
        /// Gets semiannual time interval.
        /// </summary>
        /// <returns>Semiannual time interval.</returns>
        public static TimeInterval Semiannual()
        {
            return _semiannual;
        }

        /// <summary>
        /// Gets yearly time interval.
        /// </summary>
        /// <returns>Yearly time interval.</returns>
        public static TimeInterval Yearly()
        {
            return _yearly;
        }

        /// <summary>
        /// Converts TimeInterval into string interpretation.
        /// </summary>
        /// <returns>The string interpretatuion of this object instance.</returns>
        public override string ToString()
        {
            return _interval;
        }

        /// <summary>
        /// Compares two TimeInterval objects.
        /// </summary>
        /// <returns>true if two objects are equals; false otherwise.</returns>
        public override bool Equals(object obj)
        {
            var other = obj as TimeInterval;
            if (other == null)
                return false;

            // Equality uses only the code and the count. The display name is derived from them.
            return (_numberOfIntervals == other._numberOfIntervals && _code == other._code);
        }

        /// <summary>
        /// The hash function for the TimeInterval object.
        /// </summary>
        /// <returns>Hash code for the object.</returns>
        public override int GetHashCode()
        {
            // Every construction path in this class derives the name from the code and the count,
            // so equal intervals built here hash alike.
            return _interval.GetHashCode();
        }

        private static string getNameByTimeIntervalCode(TimeIntervalCode code, uint numberOfIntervals)
        {
            if (code == TimeIntervalCode.Minutely)
            {
                return numberOfIntervals.ToString();
            }

            // Non-minutely names ignore the count. For example, Daily gives "Daily".
            return string.Format("{0}", code);
        }

        private void serializeRecentVersion(IBitWriter archive)
        {
            // Layout: one code byte, then the count as UInt32. The count is written for every
            // code, unlike in version 0.
            archive.WriteByte((byte) Code);
            ArchiveUtils.WriteUInt32(archive, NumberOfIntervals);
        }

        /// <summary>
        /// Version 0 stored a count only for Minutely, so other codes get a count of 1.
        /// </summary>
        private void deserializeVersion0(IBitReader archive)
        {
            _code = (TimeIntervalCode) archive.ReadByte();

            _numberOfIntervals = 1;
            if (_code == TimeIntervalCode.Minutely)
                _numberOfIntervals = ArchiveUtils.ReadUInt32(archive);

            _interval = getNameByTimeIntervalCode(_code, _numberOfIntervals);
        }

        private void deserializeVersion1(IBitReader archive)
        {
            _code = (TimeIntervalCode) archive.ReadByte();
            _numberOfIntervals = ArchiveUtils.ReadUInt32(archive);

            _interval = getNameByTimeIntervalCode(_code, _numberOfIntervals);
        }

        #region Formatting

        public virtual string ToString(Continuation formattingContinuation)
        {
            formattingContinuation.VerifyArgumentNotNull("formattingContinuation");
            // Minutely and calendar intervals are formatted by separate continuation methods.
            if (_code == TimeIntervalCode.Minutely)
            {
                return formattingContinuation.FormatMinutelyInterval(this);
            }
            return formattingContinuation.FormatNotMinutelyInterval(this);
        }

        #endregion Formatting

        #region Serialization

        public IBitWriter Serialize(byte version)
        {
            IBitWriter archive = new BitWriter();
            // Output always starts with SERIALIZATION_VERSION, followed by the latest layout, in a
            // new writer.
            archive.WriteByte(SERIALIZATION_VERSION);
            serializeRecentVersion(archive);
            return archive;
        }

        public void Deserialize(byte version, IBitReader reader)
        {
            reader.VerifyArgumentNotNull("archive");
            // The layout is chosen by the version byte in the stream.
            var versionBeingRead = reader.ReadByte();
            switch (versionBeingRead)
            {
                case 0:
                    deserializeVersion0(reader);
                    break;
                case SERIALIZATION_VERSION:
                    deserializeVersion1(reader);
                    break;
                default:
                    QUAREVIAUtils.Verify(false, "Not supported serialization version {0} of the type {1}.", versionBeingRead,
                            typeof (TimeInterval));
                    break;
            }
        }

        #endregion Serialization
    }
}
