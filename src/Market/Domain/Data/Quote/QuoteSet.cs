/*
 * Groups quotes that share one UTC timestamp into a time-series item, with an index and first/last
 * markers that give its place in a sequence. Serialization writes the time, both markers, an 8-bit
 * quote count, and each quote as a counted byte array of its own serialized form. Reading rebuilds
 * the list through SerializationFactory. The time layout depends on the version: version 0 uses
 * milliseconds of the day plus a day count, and later versions use the shared date-time encoding.
 */
#region

using System;
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

#endregion

namespace QUAREVIA.Market.Domain.Data.Quote
{
    public class QuoteSet : ITimeSeriesData
    {

        #region Constants

        private IList<QuoteBase> _quotes;
        /// <summary>
        /// The count is written in 8 bits, so the format carries 0 to 255 quotes.
        /// </summary>
        private const int QUOTE_COUNT_BITS = 8;
        private bool _isFirst = false;
        private bool _isLast = false;
        private int _index = 0;
        #endregion
        
        private DateTime _utcDateTime = QUAREVIAEpoch.EARLIEST_TIME;

        public QuoteSet(DateTime utcDateTime, bool isFirst)
        {
            UtcDateTime = utcDateTime;
            _quotes = new List<QuoteBase>();
            _isFirst = isFirst;
            _isLast = true; // next will override it.
        }

        public QuoteSet(DateTime utcDateTime, int index)
        {
            UtcDateTime = utcDateTime;
            _quotes = new List<QuoteBase>();
            _index = index;
            // Index 0 marks the set as first.
            _isFirst = index == 0;
            _isLast = true;
        }

        public QuoteSet(byte version, IBitReader reader)
        {
            desereialize(version, reader);
        }

        #region Public Properties


        public IList<QuoteBase> Quotes
        {
            get { return _quotes; }
        }

        public bool IsFirst
        {
            get { return _isFirst; }
            set { _isFirst = value; }
        }

        public bool IsLast
        {
            get { return _isLast; }
            set { _isLast = value; }
        }

        /// <summary>
        /// Set only by the index constructor. It isn't serialized, so a deserialized set reports 0.
        /// </summary>
        public int Index
        {
            get { return _index; }
        }

        #endregion Public Properties

        #region Public Methods

        public void Add(QuoteBase quote)
        {
            if (quote == null)
            {
                throw new ArgumentNullException("quote");
            }

            _quotes.Add(quote);
        }

        #endregion Public Methods

        #region Serialization Methods

        public virtual IBitWriter Serialize(byte version)
        {
            IBitWriter targetWriter = serializeTimeSection(version);
            targetWriter.WriteBool(_isFirst);
            targetWriter.WriteBool(_isLast);
            targetWriter.WriteUInt((uint) _quotes.Count, QUOTE_COUNT_BITS);
                
            for (int i = 0; i < _quotes.Count; i++)
            {
                // Each quote is serialized with the set's version and prefixed with its length, so
                // the reader can give each one its own counted reader.
                targetWriter.WriteCountedByteArray(_quotes[i].Serialize(version).Bytes);
            }

            return targetWriter;
        }

        public void Deserialize(byte version, IBitReader reader)
        {
            desereialize(version, reader);
        }


        /// <summary>
        /// Replaces the list. Each entry is rebuilt by SerializationFactory and cast with as, so an
        /// object that isn't a QuoteBase becomes a null entry.
        /// </summary>
        private void desereialize(byte version, IBitReader reader)
        {
            deserializeTimeSection(version, reader);
            _quotes = new List<QuoteBase>();
            _isFirst = reader.ReadBool();
            _isLast = reader.ReadBool();
            uint quoteCount = reader.ReadUInt(QUOTE_COUNT_BITS);
            for (uint i = 0; i < quoteCount; i++)
            {
                _quotes.Add(SerializationFactory.DeserializeObject(reader.GetCountedReader()) as QuoteBase);
            }
        }

        private void deserializeTimeSection(byte version, IBitReader reader)
        {
            // Assigns _utcDateTime directly, which skips the Kind check and Truncate done by the
            // UtcDateTime setter.
            switch (version)
            {
                case 0:
                    // Version 0 reads milliseconds of the day before the day count, in the same
                    // order serializeTimeSection writes them.
                    TimeSpan timeOfDay = TimeSpan.FromMilliseconds(reader.ReadUInt(QUAREVIAEpoch.TIMEOFDAY_MILLISECONDS_WIDTH));
                    _utcDateTime = TimeUtilities.FromDays(reader.ReadUInt(QUAREVIAEpoch.DAYS_WIDTH)) + timeOfDay;
                    break;
                default:
                    _utcDateTime = reader.ReadQUAREVIADateTime();
                    break;
            }
        }


        private IBitWriter serializeTimeSection(byte version)
        {
            IBitWriter targetWriter = new BitWriter();

            switch (version)
            {
                case 0:
                    // The cast drops any fraction of a millisecond from TotalMilliseconds.
                    targetWriter.WriteUInt((uint) _utcDateTime.TimeOfDay.TotalMilliseconds, QUAREVIAEpoch.TIMEOFDAY_MILLISECONDS_WIDTH);
                    targetWriter.WriteUInt((uint) _utcDateTime.Date.ToDays(), QUAREVIAEpoch.DAYS_WIDTH);
                    break;
                default:
                    targetWriter.WriteQUAREVIADateTime(_utcDateTime);
                    break;
            }

            return targetWriter;
        }

        #endregion Serialization Methods

        /// <summary>
        /// Ordering is delegated to TimeSeriesDataComparer.
        /// </summary>
        public int CompareTo(object objToCompare)
        {
            return TimeSeriesDataComparer.Compare(this, objToCompare);
        }
        
        #region Public Properties

        public DateTime UtcDateTime
        {
            get { return _utcDateTime; }
            set
            {
                // Rejects any Kind other than Utc, then stores the value after Truncate.
                if (DateTimeKind.Utc != value.Kind)
                {
                    throw new ArgumentException("The specified time was not in UTC");
                }
                _utcDateTime = value.Truncate();
            }
        }

        #endregion Public Properties

        #region Object Overloads

        public override string ToString()
        {
            ToStringUtility toStringUtility = new ToStringUtility(GetType());
            toStringUtility.Append("IsFirst", _isFirst);
            toStringUtility.Append("IsLast", _isLast);
            for (int i = 0; i < _quotes.Count; i++)
            {
                toStringUtility.Append(string.Format("Quote #{0}", i + 1), _quotes[i]);
            }

            return toStringUtility.ToString();
        }

        #endregion Object Overloads
    }
}
