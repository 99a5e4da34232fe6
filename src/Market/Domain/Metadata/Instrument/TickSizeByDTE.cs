/*
 * Holds one commodity's tick size, daily settlement tick size, tick value, period start,
 * roll-prior-to-expiration days and spot-month flag, and converts them to and from a bit stream.
 * Values come in through the full constructor, the copy constructor, or the reader constructor and
 * Deserialize, which share one private reader. serialize and deserialize must handle the fields in
 * the same order. After an alignment step, the last two fields are read only while bits remain, so
 * a stream that ends before them still loads. Equals compares all seven fields.
 */
namespace QUAREVIA.Market.Domain.Metadata.Instrument
{
    using QUAREVIA.Framework.Core.Utility;
    using QUAREVIA.Framework.Domain.Data;
    using QUAREVIA.Framework.Domain.DataContract;

    public sealed class TickSizeByDTE : ISerializable
    {
        private int _commodityId;
        private double _dailySettlementTickSize;
        private bool _includeSpotMonths;
        private int _periodStart;
        private int _rollPriorToExpirationDays;
        private double _tickSize;
        private double _tickValue;

        public TickSizeByDTE(int commodityId, double tickSize, double dailySettlementTickSize, double tickValue, int periodStart, int rollPriorToExpirationDays, bool includeSpotMonths)
        {
            this._commodityId = commodityId;
            this._tickSize = tickSize;
            this._dailySettlementTickSize = dailySettlementTickSize;
            this._tickValue = tickValue;
            this._periodStart = periodStart;
            this._rollPriorToExpirationDays = rollPriorToExpirationDays;
            this._includeSpotMonths = includeSpotMonths;
        }

        /// <summary>
        /// Copies all seven fields one by one; obj must not be null, since its fields are read
        /// directly.
        /// </summary>
        public TickSizeByDTE(TickSizeByDTE obj)
        {
            this._commodityId = obj._commodityId;
            this._tickSize = obj._tickSize;
            this._dailySettlementTickSize = obj._dailySettlementTickSize;
            this._tickValue = obj._tickValue;
            this._periodStart = obj._periodStart;
            this._rollPriorToExpirationDays = obj._rollPriorToExpirationDays;
            this._includeSpotMonths = obj._includeSpotMonths;
        }

        /// <summary>
        /// Builds the object from the stream through the same private reader that Deserialize uses.
        /// </summary>
        public TickSizeByDTE(byte version, IBitReader reader)
        {
            this.deserialize(reader);
        }

        /// <summary>
        /// Overwrites the fields in place. If the stream ends before the trailing fields, those
        /// fields keep the values they already held.
        /// </summary>
        public void Deserialize(byte version, IBitReader reader)
        {
            this.deserialize(reader);
        }

        private void deserialize(IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");
            // Reads in the order serialize writes: commodity id, tick size, tick value, period
            // start, roll days, then the trailing fields.
            this._commodityId = (int) reader.ReadVarByteULong();
            this._tickSize = reader.ReadDouble();
            this._tickValue = reader.ReadDouble();
            this._periodStart = (int) reader.ReadVarByteULong();
            this._rollPriorToExpirationDays = (int) reader.ReadVarByteULong();
            // Mirrors writer.Align in serialize, so both sides pass over the same padding before
            // the trailing fields.
            reader.Align();
            // Each trailing field is read only if bits remain. For an object built by the reader
            // constructor from a stream that stops here, the daily settlement tick size stays 0.0
            // and the flag stays false.
            if (reader.AvailableBits > 0)
            {
                this._dailySettlementTickSize = reader.ReadDouble();
            }
            if (reader.AvailableBits > 0)
            {
                this._includeSpotMonths = reader.ReadBool();
            }
        }

        /// <summary>
        /// Doubles are compared with exact inequality. A NaN tick size never equals itself, so such
        /// an object is unequal even to its own copy.
        /// </summary>
        public override bool Equals(object obj)
        {
            TickSizeByDTE edte = obj as TickSizeByDTE;
            if (edte == null)
            {
                return false;
            }
            if (this._commodityId != edte._commodityId)
            {
                return false;
            }
            if (this._tickSize != edte._tickSize)
            {
                return false;
            }
            if (this._dailySettlementTickSize != edte._dailySettlementTickSize)
            {
                return false;
            }
            if (this._tickValue != edte._tickValue)
            {
                return false;
            }
            if (this._periodStart != edte._periodStart)
            {
                return false;
            }
            if (this._rollPriorToExpirationDays != edte._rollPriorToExpirationDays)
            {
                return false;
            }
            if (this._includeSpotMonths != edte._includeSpotMonths)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each call returns a new writer holding the full encoding. The version argument does not
        /// change the layout written.
        /// </summary>
        public IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            this.serialize(writer);
            return writer;
        }

        private void serialize(IBitWriter writer)
        {
            writer.WriteVarByteULong((ulong) this._commodityId);
            writer.WriteDouble(this._tickSize);
            writer.WriteDouble(this._tickValue);
            writer.WriteVarByteULong((ulong) this._periodStart);
            writer.WriteVarByteULong((ulong) this._rollPriorToExpirationDays);
            // Must stay in step with reader.Align in deserialize; removing one side shifts every
            // later bit.
            writer.Align();
            // The trailing fields are always written, so streams made here always carry them.
            writer.WriteDouble(this._dailySettlementTickSize);
            writer.WriteBool(this._includeSpotMonths);
        }

        public override string ToString()
        {
            // Lists all seven fields by name, in the same order that Equals checks them.
            return new ToStringUtility(typeof(TickSizeByDTE)).Append("CommodityId", (object) this._commodityId).Append("TickSize", (object) this._tickSize).Append("DailySettlementTickSize", (object) this._dailySettlementTickSize).Append("TickValue", (object) this._tickValue).Append("PeriodStart", (object) this._periodStart).Append("RollPriorToExpirationDays", (object) this._rollPriorToExpirationDays).Append("IncludeSpotMonths", (object) this._includeSpotMonths).ToString();
        }

        public int CommodityId
        {
            get
            {
                return this._commodityId;
            }
        }

        /// <summary>
        /// Comes only from the constructor arguments, the source object, or the stream when it was
        /// present.
        /// </summary>
        public double DailySettlementTickSize
        {
            get
            {
                return this._dailySettlementTickSize;
            }
        }

        /// <summary>
        /// False when built by the reader constructor from a stream that held no flag.
        /// </summary>
        public bool IncludeSpotMonths
        {
            get
            {
                return this._includeSpotMonths;
            }
        }

        public int PeriodStart
        {
            get
            {
                return this._periodStart;
            }
        }

        public int RollPriorToExpirationDays
        {
            get
            {
                return this._rollPriorToExpirationDays;
            }
        }

        public double TickSize
        {
            get
            {
                return this._tickSize;
            }
        }

        public double TickValue
        {
            get
            {
                return this._tickValue;
            }
        }
    }
}
