using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Data.Quote
{
    /// <summary>
    /// Represents types of special quotes.
    /// </summary>
    public sealed class Special : QuoteBase
    {
        /// <summary>
        /// These numbers are written to the stream as a single byte, so existing members must keep
        /// their values.
        /// </summary>
        private enum SpecialType : byte
        {
            Undefined = 0,
            Open = 1,
            High = 2,
            Low = 3,
            Close = 4,
            Settlement = 5,
            OpenInterest = 6,
            DailyVolume = 7,
            BullishConsensus = 8,
            Last = 10,
            UpTicks = 11,
            DownTicks = 12,
            OpenRangeHigh = 13,
            OpenRangeLow = 14,
            CloseRangeHigh = 15,
            CloseRangeLow = 16
        }

        /// <summary>
        /// Each NotSet marker is also the clear value: assigning it to the matching property
        /// empties the optional slot. For OpenInterest and the tick counts that marker is 0, so a
        /// real zero cannot be stored.
        /// </summary>
        public static readonly ulong OpenInterestNotSet = 0;
        /// <summary>
        /// Because 255 is the marker, a bullish consensus of 255 cannot be stored; assigning it
        /// clears the field instead.
        /// </summary>
        public static readonly byte BullishConsensusNotSet = byte.MaxValue;
        public static readonly uint TicksNotSet = 0;
        public static readonly DateTime TimeNotSet = DateTime.MinValue;

        /// <summary>
        /// A Special holds TradingDate plus at most one optional field, kept as a type tag and a
        /// double. Undefined means the slot is empty and the double is ignored.
        /// </summary>
        private SpecialType _specialType;
        private double _specialValue;
        private DateTime _tradingDate = TimeNotSet;

        public Special(DateTime utcDateTime, int instrumentId, DateTime tradingDate) : base(utcDateTime, instrumentId)
        {
            _tradingDate = tradingDate;
        }

        public Special(DateTime utcDateTime, int instrumentId) : base(utcDateTime, instrumentId)
        {
        }

        public Special(Special special)
            : base(special)
        {
            assign(special);
        }

        /// <summary>
        /// Copies the source's optional field but replaces its trading date.
        /// </summary>
        public Special(Special special, DateTime tradingDate)
            : base(special)
        {
            assign(special);
            _tradingDate = tradingDate;
        }

        public Special(byte serializationVersion, IBitReader reader)
            : base(serializationVersion, reader)
        {
            deserialize(reader);
        }

        #region ISerializable Implementation

        /// <summary>
        /// Serializes Special instance.
        /// </summary>
        /// <param name="serializationVersion">Serialization version. Will serialize for that version</param>
        /// <returns>Reference to <see cref="IBitReader"/> instance.</returns>
        public override IBitWriter Serialize(byte serializationVersion)
        {
            // Layout after the base fields: trading date, type byte, then the double only when a
            // type is set. deserialize must read in exactly this order.
            IBitWriter writer = base.Serialize(serializationVersion);
            writer.WriteQUAREVIADateTime(_tradingDate);
            writer.WriteByte((byte)_specialType);
            if (_specialType != SpecialType.Undefined)
            {
                writer.WriteDouble(_specialValue);
            }
            return writer;
        }

        /// <summary>
        /// Deserializes Special instance.
        /// </summary>
        /// <param name="serializationVersion">Serialization version.</param>
        /// <param name="reader"><see cref="IBitReader"/> instance to deserialize from.</param>
        public override void Deserialize(byte serializationVersion, IBitReader reader)
        {
            base.Deserialize(serializationVersion, reader);
            deserialize(reader);
        }

        private void deserialize(IBitReader reader)
        {
            _tradingDate = reader.ReadQUAREVIADateTime();
            _specialType = (SpecialType)reader.ReadByte();
            // Undefined writes no double, so none is read here; reading one would misalign every
            // following field.
            if (_specialType != SpecialType.Undefined)
            {
                _specialValue = reader.ReadDouble();
            }
        }

        #endregion

        #region Implementation of IValueData

        /// <summary>
        /// Returns a value which represents object in string type. 
        /// </summary>
        /// <param name="format">The <see cref="string"/> format.</param>
        /// <returns>A <see cref="string"/> that represents the current object in required format.</returns>
        public override string ToString(string format)
        {
            // Only one optional field can be set, so at most one of these four shows a real price
            // and the rest show PriceNotSet.
            if (format == "G")
            {
                return string.Format("Open = {1}{0}High = {2}{0}Low = {3}{0}Close = {4}", Environment.NewLine, Open, High, Low, Close);
            }
            return this.ToString();
        }

        /// <summary>
        /// Returns a value which represents object in string type. 
        /// </summary>
        /// <returns>A <see cref="string"/> that represents the current object in required format.</returns>
        public override string ToString()
        {
            ToStringUtility builder = new ToStringUtility(typeof(Special))
                    .AppendBase(base.ToString())
                    .Append("TradingDate", _tradingDate);

            if (_specialType != SpecialType.Undefined)
            {
                builder.Append(_specialType.ToString(), _specialValue);
            }
            return builder.ToString();
        }

        #endregion

        #region ICloneable Members
        protected override object Clone()
        {
            var special = new Special(this);
            return special;
        }
        #endregion

        #region Implementation of Instance operation

        /// <summary>
        /// Gets value.
        /// </summary>
        /// <param name="specialType">Type of special quote.</param>
        /// <param name="defaultValue">Default value of special quote type.</param>
        /// <returns>Value of special</returns>
        private double getValue(SpecialType specialType, double defaultValue)
        {
            // Reading a field other than the stored one returns that field's default rather than
            // failing.
            if (_specialType != specialType)
            {
                return defaultValue;
            }
            return _specialValue;
        }

        /// <summary>
        /// Sets value.
        /// </summary>
        /// <param name="specialType">Type of special quote.</param>
        /// <param name="value">Value of specified special type.</param>
        /// <param name="defaultValue">Default value of special quote type.</param>
        private void setValue(SpecialType specialType, double value, double defaultValue)
        {
            // Setting the stored field, or any field while the slot is empty, stores the value, or
            // clears the slot when the value equals the default. Example: Open = 1.5 then Open =
            // PriceNotSet leaves the slot Undefined. A different field may only be given its
            // default, which is then ignored.
            if (_specialType == specialType || _specialType == SpecialType.Undefined)
            {
                if (value == defaultValue)
                {
                    _specialType = SpecialType.Undefined;
                }
                else
                {
                    _specialType = specialType;
                    _specialValue = value;
                }
            }
            else if (value != defaultValue)
            {
                throw new InvalidOperationException("Only one optional field can be added to the Special (in addition to TradingDate).");
            }
        }
        #endregion

        #region Implementation of Instance variables

        public DateTime TradingDate
        {
            get { return _tradingDate; }
        }

        /// <summary>
        /// Gets or sets opening price.
        /// </summary>
        public double Open
        {
            get { return getValue(SpecialType.Open, PriceNotSet); }
            set { setValue(SpecialType.Open, value, PriceNotSet); }
        }

        public uint OpenPrecision
        {
            get
            {
                // The decimal cast throws OverflowException for NaN, infinity or magnitudes beyond
                // the decimal range, so precision is only available for finite prices within that
                // range.
                var d = (decimal)Open;
                return ExposedDecimal.GetPrecision(ref d);
            }
        }

        /// <summary>
        /// Gets or sets highest price.
        /// </summary>
        public double High
        {
            get { return getValue(SpecialType.High, PriceNotSet); }
            set { setValue(SpecialType.High, value, PriceNotSet); }
        }

        public uint HighPrecision
        {
            get
            {
                var d = (decimal)High;
                return ExposedDecimal.GetPrecision(ref d);
            }
        }

        /// <summary>
        /// Gets or sets lowest price.
        /// </summary>
        public double Low
        {
            get { return getValue(SpecialType.Low, PriceNotSet); }
            set { setValue(SpecialType.Low, value, PriceNotSet); }
        }

        public uint LowPrecision
        {
            get
            {
                var d = (decimal)Low;
                return ExposedDecimal.GetPrecision(ref d);
            }
        }

        /// <summary>
        /// Gets or sets closing price.
        /// </summary>
        public double Close
        {
            get { return getValue(SpecialType.Close, PriceNotSet); }
            set { setValue(SpecialType.Close, value, PriceNotSet); }
        }

        public uint ClosePrecision
        {
            get
            {
                var d = (decimal)Close;
                return ExposedDecimal.GetPrecision(ref d);
            }
        }

        /// <summary>
        /// Gets or sets settlement price.
        /// </summary>
        public double Settlement
        {
            get { return getValue(SpecialType.Settlement, PriceNotSet); }
            set { setValue(SpecialType.Settlement, value, PriceNotSet); }
        }

        public uint SettlementPrecision
        {
            get
            {
                var d = (decimal)Settlement;
                return ExposedDecimal.GetPrecision(ref d);
            }
        }

        /// <summary>
        /// Gets or sets open interest value.
        /// </summary>
        public ulong OpenInterest
        {
            // The count round-trips through a double, so values above 2^53 lose precision. For
            // example, 9007199254740993 reads back as 9007199254740992.
            get { return (ulong)getValue(SpecialType.OpenInterest, OpenInterestNotSet); }
            set { setValue(SpecialType.OpenInterest, value, OpenInterestNotSet); }
        }

        /// <summary>
        /// Gets or sets daily volume (not cumulative.)
        /// </summary>
        public ulong DailyVolume
        {
            // Uses the same double storage as OpenInterest, so volumes above 2^53 are rounded.
            get { return (ulong)getValue(SpecialType.DailyVolume, VolumeNotSet); }
            set { setValue(SpecialType.DailyVolume, value, VolumeNotSet); }
        }

        /// <summary>
        /// Gets or sets bullish consensus.
        /// </summary>
        public byte BullishConsensus
        {
            get { return (byte)getValue(SpecialType.BullishConsensus, BullishConsensusNotSet); }
            set { setValue(SpecialType.BullishConsensus, value, BullishConsensusNotSet); }
        }

        /// <summary>
        /// Gets or sets last price.
        /// </summary>
        public double Last
        {
            get { return getValue(SpecialType.Last, PriceNotSet); }
            set { setValue(SpecialType.Last, value, PriceNotSet); }
        }

        /// <summary>
        /// Gets or sets upticks.
        /// </summary>
        public uint UpTicks
        {
            get { return (uint)getValue(SpecialType.UpTicks, TicksNotSet); }
            set { setValue(SpecialType.UpTicks, value, TicksNotSet); }
        }

        /// <summary>
        /// Gets or sets down ticks.
        /// </summary>
        public uint DownTicks
        {
            get { return (uint)getValue(SpecialType.DownTicks, TicksNotSet); }
            set { setValue(SpecialType.DownTicks, value, TicksNotSet); }
        }

        /// <summary>
        /// Gets or sets open range high price.
        /// </summary>
        public double OpenRangeHigh
        {
            get { return getValue(SpecialType.OpenRangeHigh, PriceNotSet); }
            set { setValue(SpecialType.OpenRangeHigh, value, PriceNotSet); }
        }

        /// <summary>
        /// Gets or sets open range low price.
        /// </summary>
        public double OpenRangeLow
        {
            get { return getValue(SpecialType.OpenRangeLow, PriceNotSet); }
            set { setValue(SpecialType.OpenRangeLow, value, PriceNotSet); }
        }

        /// <summary>
        /// Gets or sets close range high price.
        /// </summary>
        public double CloseRangeHigh
        {
            get { return getValue(SpecialType.CloseRangeHigh, PriceNotSet); }
            set { setValue(SpecialType.CloseRangeHigh, value, PriceNotSet); }
        }

        /// <summary>
        /// Gets or sets close range low price.
        /// </summary>
        public double CloseRangeLow
        {
            get { return getValue(SpecialType.CloseRangeLow, PriceNotSet); }
            set { setValue(SpecialType.CloseRangeLow, value, PriceNotSet); }
        }

        #endregion // Instance variables

        #region ICloneable<Special> Members

        public override void Assign(object obj)
        {
            base.Assign(obj);
            // base.Assign runs before the unchecked cast. If obj is not a Special, the cast throws
            // after the base part has already been overwritten.
            assign((Special)obj);
        }

        private void assign(Special obj)
        {
            // The optional field is copied as its tag and double, so the copy shares no state with
            // the source.
            _tradingDate = obj._tradingDate;
            _specialType = obj._specialType;
            _specialValue = obj._specialValue;
        }

        #endregion
    }
}
