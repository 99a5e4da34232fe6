/*
 * Holds the settings that describe a time series request: time interval, recalculation mode, tick
 * filters, sales condition, price scale, session specification and continuation. Instances come
 * from defaults, from another specification, or from a binary archive. Serialize writes a version
 * byte and then the fields in a fixed order. Deserialize reads the version byte and dispatches to
 * the reader for that layout, so older archives still load. Equals and GetHashCode both cover all
 * seven fields.
 */
using System;
using System.Diagnostics;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
    public sealed class TimeSeriesSpecification : IArchiveSerializable
    {
        #region constants

        /// <summary>
        /// Serialize writes this version, and Deserialize still reads 0 and 1. Version 2 added the
        /// sales-condition byte, and from version 1 on the time interval sits in a counted byte
        /// array.
        /// </summary>
        private const int SERIALIZATION_VERSION = 2;

        #endregion
        
        private TimeInterval _timeInterval;
        private RecalculationMode _recalculationMode;
        private TickFilters _tickFilters;
        private SalesCondition _salesCondition;
        private PriceScale _priceScale;
        private SessionSpecification _sessionSpecification;
        private Continuation _continuation;


        #region constructors
        /// <summary>
        /// TimeSeriesSpecification() request constructor
        /// </summary>
        public TimeSeriesSpecification()
        {
            // Defaults are one-minute bars recalculated at end of bar, the default tick, sales and
            // price settings, a new session specification and a standard commodity continuation.
            _timeInterval = TimeInterval.Minutely(1);
            _recalculationMode = Data.TimeSeries.RecalculationMode.EndOfBar();
            _tickFilters = Data.TimeSeries.TickFilters.Default;
            _salesCondition = Data.TimeSeries.SalesCondition.Default;
            _priceScale = Data.TimeSeries.PriceScale.Default;
            _sessionSpecification = new SessionSpecification();
            _continuation = Continuation.Standard(ContinuationMode.Commodity);
        }

        /// <summary>
        /// TimeSeriesSpecification(TimeSeriesSpecification timeSeriesSpecToCopy) copy constructor
        /// </summary>
        public TimeSeriesSpecification(TimeSeriesSpecification timeSeriesSpecToCopy)
        {
            // The TimeInterval, Continuation and RecalculationMode instances are shared with the
            // source. The session specification is a new instance built from the source's, so the
            // copy's session object is not the source's.
            _timeInterval = timeSeriesSpecToCopy._timeInterval;
            _continuation = timeSeriesSpecToCopy._continuation;
            _recalculationMode = timeSeriesSpecToCopy._recalculationMode;
            _sessionSpecification = new SessionSpecification(timeSeriesSpecToCopy._sessionSpecification);
            _tickFilters = timeSeriesSpecToCopy._tickFilters;
            _salesCondition = timeSeriesSpecToCopy._salesCondition;
            _priceScale = timeSeriesSpecToCopy._priceScale;
        }

        /// <summary>
        /// TimeSeriesSpecification(IBitReader archive) request constructor
        /// </summary>
        public TimeSeriesSpecification(IBitReader archive)
        {
            // The session specification is created before deserializing because every reader calls
            // Deserialize on the existing instance. The other fields are assigned from static
            // readers or constructors.
            _sessionSpecification = new SessionSpecification();
            Deserialize(archive);
        }
        #endregion constructors

        /// <summary>
        /// Time interval, i.e. time bar setup for series.
        /// </summary>
        public TimeInterval TimeInterval
        {
            [DebuggerStepThrough]
            get { return _timeInterval; }
            // Setters of the reference-typed properties reject null through EnsureArgumentNotNull,
            // while the enum-typed properties accept any value.
            set { _timeInterval = value.EnsureArgumentNotNull(); }
        }

        /// <summary>
        /// How frequently the series will be recalculateted.
        /// </summary>
        public RecalculationMode RecalculationMode
        {
            [DebuggerStepThrough]
            get { return _recalculationMode; }
            set { _recalculationMode = value.EnsureArgumentNotNull(); }
        }

        /// <summary>
        /// Filters for the ticks.
        /// </summary>
        public TickFilters TickFilters
        {
            [DebuggerStepThrough]
            get { return _tickFilters; }
            [DebuggerStepThrough]
            set { _tickFilters = value; }
        }

        /// <summary>
        /// Sales condition flags of the ticks.
        /// </summary>
        public SalesCondition SalesCondition
        {
            [DebuggerStepThrough]
            get { return _salesCondition; }
            [DebuggerStepThrough]
            set { _salesCondition = value; }
        }

        /// <summary>
        /// The precise specification of the price request format.
        /// </summary>
        public PriceScale PriceScale
        {
            [DebuggerStepThrough]
            get { return _priceScale; }
            [DebuggerStepThrough]
            set { _priceScale = value; }
        }

        /// <summary>
        /// Session specification of the Time Series Data.
        /// </summary>
        public SessionSpecification SessionSpecification
        {
            [DebuggerStepThrough]
            get { return _sessionSpecification; }
            [DebuggerStepThrough]
            set { _sessionSpecification = value.EnsureArgumentNotNull(); }
        }

        /// <summary>
        /// Continuation properties of the Time Series Data.
        /// </summary>
        public Continuation Continuation
        {
            [DebuggerStepThrough]
            get { return _continuation; }
            [DebuggerStepThrough]
            set { _continuation = value.EnsureArgumentNotNull(); }
        }

        /// <summary>
        /// The field order here must match deserializeVersion2 exactly.
        /// </summary>
        private void serializeRecentVersion(IBitWriter archive)
        {
            ArchiveUtils.WriteUInt32(archive, (uint)_tickFilters);
            archive.WriteByte((byte)_salesCondition);
            archive.WriteByte((byte)_priceScale);
            // The time interval is written into its own buffer with its own version byte and
            // stored as a counted byte array, so readers take it back through GetCountedReader.
            archive.WriteCountedByteArray(_timeInterval.Serialize(SERIALIZATION_VERSION).Bytes);
            _recalculationMode.Serialize(archive);
            _sessionSpecification.Serialize(archive);
            Data.TimeSeries.Continuation.Serialize(_continuation, archive);
        }

        /// <summary>
        /// Version 0 has no sales-condition byte, so _salesCondition keeps its current value, which
        /// is the enum's zero value when built from an archive. The time interval is read inline
        /// from the main stream.
        /// </summary>
        private void deserializeVersion0(IBitReader archive)
        {
            _tickFilters = (TickFilters) ArchiveUtils.ReadUInt32(archive);
            _priceScale = (PriceScale) archive.ReadByte();
            // TimeInterval picks its format from the version byte it reads from the stream, not
            // from the serializationVersion argument.
            _timeInterval = new TimeInterval(serializationVersion: 0, reader: archive);
            _recalculationMode = Data.TimeSeries.RecalculationMode.Deserialize(archive);
            _sessionSpecification.Deserialize(archive);
            _continuation = Data.TimeSeries.Continuation.Deserialize(archive);
        }

        private void deserializeVersion1(IBitReader archive)
        {
            _tickFilters = (TickFilters) ArchiveUtils.ReadUInt32(archive);
            _priceScale = (PriceScale) archive.ReadByte();
            // From version 1 on, the interval is read through a counted reader over its own byte
            // array.
            _timeInterval = new TimeInterval(serializationVersion: 1, reader: archive.GetCountedReader());
            _recalculationMode = Data.TimeSeries.RecalculationMode.Deserialize(archive);
            _sessionSpecification.Deserialize(archive);
            _continuation = Data.TimeSeries.Continuation.Deserialize(archive);
        }

        private void deserializeVersion2(IBitReader archive)
        {
            _tickFilters = (TickFilters)ArchiveUtils.ReadUInt32(archive);
            // Version 2 reads the sales condition between tick filters and price scale, the same
            // order serializeRecentVersion writes.
            _salesCondition = (SalesCondition)archive.ReadByte();
            _priceScale = (PriceScale)archive.ReadByte();
            _timeInterval = new TimeInterval(serializationVersion: 1, reader: archive.GetCountedReader());
            _recalculationMode = Data.TimeSeries.RecalculationMode.Deserialize(archive);
            _sessionSpecification.Deserialize(archive);
            _continuation = Data.TimeSeries.Continuation.Deserialize(archive);
        }

        #region Serialization

        public void Serialize(IBitWriter archive)
        {
            archive.VerifyArgumentNotNull("archive");

            // The version byte goes first so Deserialize can choose the matching reader.
            archive.WriteByte(SERIALIZATION_VERSION);
            serializeRecentVersion(archive);
        }

        public void Deserialize(IBitReader archive)
        {
            archive.VerifyArgumentNotNull("archive");

            var version = archive.ReadByte();

            switch (version)
            {
                case 0:
                    deserializeVersion0(archive);
                    break;
                case 1:
                    deserializeVersion1(archive);
                    break;
                case 2:
                    deserializeVersion2(archive);
                    break;
                default:
                    // Any other version is reported through verification and reads no fields.
                    QUAREVIAUtils.Verify(false, "Not supported serialization version {0} of the type {1}.", version,
                        typeof (TimeSeriesSpecification));
                    break;
            }
        }

        #endregion Serialization

        #region Comparison

        public override bool Equals(object obj)
        {
            var other = obj as TimeSeriesSpecification;
            if (other == null)
                return false;

            // The static object.Equals compares each field with that field's own Equals. Two
            // TimeInterval fields therefore match on code and count even when they are different
            // instances.
            return Equals(_timeInterval, other._timeInterval) &&
                   Equals(_recalculationMode, other._recalculationMode) &&
                   Equals(_tickFilters, other._tickFilters) &&
                   Equals(_salesCondition, other._salesCondition) &&
                   Equals(_priceScale, other._priceScale) &&
                   Equals(_sessionSpecification, other._sessionSpecification) &&
                   Equals(_continuation, other._continuation);
        }

        public override int GetHashCode()
        {
            // Each field is folded into the running hash, starting from SEED, over the same seven
            // fields that Equals compares.
            return HashCodeUtility.hash(
                       HashCodeUtility.hash(
                           HashCodeUtility.hash(
                               HashCodeUtility.hash(
                                   HashCodeUtility.hash(
                                       HashCodeUtility.hash(
                                           HashCodeUtility.hash(HashCodeUtility.SEED, _timeInterval), _recalculationMode),
                                       _tickFilters), _salesCondition), _priceScale), _sessionSpecification),
                   _continuation);
        }

        #endregion
    }
}
