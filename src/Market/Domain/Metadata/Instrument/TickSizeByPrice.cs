/*
 * Holds one tick-size rule for a commodity that applies from a minimum price, with a flag for
 * using an offset price. It also carries the tick value and the daily settlement tick size. Values
 * come from the constructor or from Deserialize, and the public properties only read them.
 * Serialize and deserialize share one field order, ending with an alignment step and a daily
 * settlement tick size that readers treat as optional. The version argument is ignored on both
 * sides.
 */
namespace QUAREVIA.Market.Domain.Metadata.Instrument
{
    using QUAREVIA.Framework.Core.Utility;
    using QUAREVIA.Framework.Domain.Data;
    using QUAREVIA.Framework.Domain.DataContract;

    public sealed class TickSizeByPrice : ISerializable
    {
        private int _commodityId;
        private double _dailySettlementTickSize;
        private double _minimumPrice;
        private double _tickSize;
        private double _tickValue;
        private bool _useOffsetPrice;

        public TickSizeByPrice(int commodityId, double tickSize, double dailySettlementTickSize, double tickValue, double minimumPrice, bool useOffsetPrice)
        {
            this._commodityId = commodityId;
            this._tickSize = tickSize;
            this._dailySettlementTickSize = dailySettlementTickSize;
            this._tickValue = tickValue;
            this._minimumPrice = minimumPrice;
            this._useOffsetPrice = useOffsetPrice;
        }

        /// <summary>
        /// A fresh object has a daily settlement tick size of 0.0 when the stream carries nothing
        /// after the aligned boundary.
        /// </summary>
        public TickSizeByPrice(byte version, IBitReader reader)
        {
            this.deserialize(reader);
        }

        public void Deserialize(byte version, IBitReader reader)
        {
            this.deserialize(reader);
        }

        /// <summary>
        /// Reads the fields in the order serialize writes them: commodity id, tick size, tick
        /// value, minimum price, offset-price flag, alignment, then the optional daily settlement
        /// tick size.
        /// </summary>
        private void deserialize(IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");
            this._commodityId = (int) reader.ReadVarByteULong();
            this._tickSize = reader.ReadDouble();
            this._tickValue = reader.ReadDouble();
            this._minimumPrice = reader.ReadDouble();
            this._useOffsetPrice = reader.ReadBool();
            // The bool just read can leave the reader in the middle of a byte. Aligning here
            // matches the writer's Align, so both sides agree on where the trailing double starts.
            reader.Align();
            // When no bits remain, the daily settlement tick size keeps its current value: 0.0 for
            // a newly read object, or the previous value when Deserialize is called on an existing
            // one.
            if (reader.AvailableBits > 0)
            {
                this._dailySettlementTickSize = reader.ReadDouble();
            }
        }

        /// <summary>
        /// Checks all six fields with exact comparisons, so doubles that differ only by rounding
        /// make the objects unequal, and a NaN field makes an object unequal even to itself.
        /// </summary>
        public override bool Equals(object obj)
        {
            TickSizeByPrice eprice = obj as TickSizeByPrice;
            if (eprice == null)
            {
                return false;
            }
            if (this._commodityId != eprice._commodityId)
            {
                return false;
            }
            if (this._tickSize != eprice._tickSize)
            {
                return false;
            }
            if (this._dailySettlementTickSize != eprice._dailySettlementTickSize)
            {
                return false;
            }
            if (this._tickValue != eprice._tickValue)
            {
                return false;
            }
            if (this._minimumPrice != eprice._minimumPrice)
            {
                return false;
            }
            if (this._useOffsetPrice != eprice._useOffsetPrice)
            {
                return false;
            }
            return true;
        }

        public IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            this.serialize(writer);
            return writer;
        }

        /// <summary>
        /// Every field is written, including the flag, so a serialize-then-deserialize round trip
        /// restores an object that compares equal unless a double field is NaN.
        /// </summary>
        private void serialize(IBitWriter writer)
        {
            writer.WriteVarByteULong((ulong) this._commodityId);
            writer.WriteDouble(this._tickSize);
            writer.WriteDouble(this._tickValue);
            writer.WriteDouble(this._minimumPrice);
            writer.WriteBool(this._useOffsetPrice);
            writer.Align();
            writer.WriteDouble(this._dailySettlementTickSize);
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(TickSizeByPrice)).Append("CommodityId", (object) this._commodityId).Append("TickSize", (object) this._tickSize).Append("DailySettlementTickSize", (object) this._dailySettlementTickSize).Append("TickValue", (object) this._tickValue).Append("MinimumPrice", (object) this._minimumPrice).Append("UseOffsetPrice", (object) this._useOffsetPrice).ToString();
        }

        public int CommodityId
        {
            get
            {
                return this._commodityId;
            }
        }

        public double DailySettlementTickSize
        {
            get
            {
                return this._dailySettlementTickSize;
            }
        }

        public double MinimumPrice
        {
            get
            {
                return this._minimumPrice;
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

        public bool UseOffsetPrice
        {
            get
            {
                return this._useOffsetPrice;
            }
        }
    }
}
