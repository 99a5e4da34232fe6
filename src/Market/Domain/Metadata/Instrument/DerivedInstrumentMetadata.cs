/*
 * Represents metadata for an instrument that refers to an underlying instrument by id, layered on
 * top of InstrumentMetadata. Every public entry point that reads or changes state (Clone,
 * Deserialize, Serialize, Assign) locks the inherited SyncRoot. Base state and this class's single
 * field are handled in the same order everywhere: the base part first, then the underlying id. The
 * wire form nests the base serialization as a counted byte array, followed by the underlying id as
 * a variable-length integer.
 */
namespace QUAREVIA.Market.Domain.Metadata.Instrument
{
    using QUAREVIA.Framework.Core.Utility;
    using QUAREVIA.Framework.Domain.Data;
    using QUAREVIA.Framework.Domain.DataContract;
    using QUAREVIA.Market.Domain.Data;
    using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
    using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;
    using System;

    /// <summary>
    /// Equality requires base.Equals, the runtime type check and an equal underlying id, so two
    /// objects with the same base fields but different underlying ids are unequal.
    /// </summary>
    public class DerivedInstrumentMetadata : InstrumentMetadata, IDerivedInstrumentMetadata, IInstrumentMetadata, ISerializable, IAssignable, ICloneable
    {
        /// <summary>
        /// Id of the underlying instrument. It can be set by the constructors, by Assign, by
        /// deserialization or by subclasses through the protected setter.
        /// </summary>
        private int _underlyingInstrumentId;

        /// <summary>
        /// Takes a commodity object instead of a commodity id and has no bond-related parameters,
        /// so it passes fixed base arguments in their place: a null symbol prefix, empty alias name
        /// and description, a coupon rate of -1e+28, a maturity date of QUAREVIAEpoch.INVALID_TIME
        /// and isBenchmark false.
        /// </summary>
        public DerivedInstrumentMetadata(int instrumentId, string fullName, string displayName, string description, HighLowRule highLowRule, InstrumentType instrumentType, string exchangeInstrumentName, bool canTransmit, string instrumentFamily, ICommodityMetadata commodity, int? invariantId, int? contractNumber, DisplayScale contractScale, string gatewayInstrumentName, string extendedDescription, CSpecType? cSpecType, string cSpecTypeCode, int underlyingInstrumentId, double calculatedTickSize, double calculatedDailySettlementTickSize, int? symbolPrefixId, InstrumentTickerPlantType instrumentTickerPlantType, int? currencyId1, int? currencyId2, byte[] marketStatusGroup, bool isMarketStatusSupported, DateTime firstTradableDate, DateTime lastTradableDate, short instrumentBusinessType, string cfiCode, string instrumentISIN, string iSIN, int? doubleQuotesFromInstrumentKey, int? listId) : base(instrumentId, fullName, displayName, description, highLowRule, instrumentType, exchangeInstrumentName, canTransmit, instrumentFamily, commodity, invariantId, contractNumber, contractScale, gatewayInstrumentName, extendedDescription, cSpecType, cSpecTypeCode, calculatedTickSize, calculatedDailySettlementTickSize, symbolPrefixId, (string) null, "", "", -1e+28, new DateTime?(QUAREVIAEpoch.INVALID_TIME), false, instrumentTickerPlantType, currencyId1, currencyId2, marketStatusGroup, isMarketStatusSupported, firstTradableDate, lastTradableDate, instrumentBusinessType, cfiCode, instrumentISIN, iSIN, doubleQuotesFromInstrumentKey, listId)
        {
            this._underlyingInstrumentId = underlyingInstrumentId;
        }

        /// <summary>
        /// Passes every base argument through unchanged, including the bond-related ones, and keeps
        /// only the underlying id for itself.
        /// </summary>
        public DerivedInstrumentMetadata(int instrumentId, string fullName, string displayName, string description, HighLowRule highLowRule, InstrumentType instrumentType, string exchangeInstrumentName, bool canTransmit, string instrumentFamily, int commodityId, int? invariantId, int? contractNumber, DisplayScale contractScale, string gatewayInstrumentName, string extendedDescription, CSpecType? cSpecType, string cSpecTypeCode, int underlyingInstrumentId, double calculatedTickSize, double calculatedDailySettlementTickSize, int? symbolPrefixId, string symbolPrefix, string bondAliasName, string bondAliasDescription, double couponRate, DateTime? maturityDate, bool isBenchmark, InstrumentTickerPlantType instrumentTickerPlantType, int? currencyId1, int? currencyId2, byte[] marketStatusGroup, bool isMarketStatusSupported, DateTime firstTradableDate, DateTime lastTradableDate, short instrumentBusinessType, string cfiCode, string instrumentISIN, string iSIN, int? doubleQuotesFromInstrumentKey, int? listId) : base(instrumentId, fullName, displayName, description, highLowRule, instrumentType, exchangeInstrumentName, canTransmit, instrumentFamily, commodityId, invariantId, contractNumber, contractScale, gatewayInstrumentName, extendedDescription, cSpecType, cSpecTypeCode, calculatedTickSize, calculatedDailySettlementTickSize, symbolPrefixId, symbolPrefix, bondAliasName, bondAliasDescription, couponRate, maturityDate, isBenchmark, instrumentTickerPlantType, currencyId1, currencyId2, marketStatusGroup, isMarketStatusSupported, firstTradableDate, lastTradableDate, instrumentBusinessType, cfiCode, instrumentISIN, iSIN, doubleQuotesFromInstrumentKey, listId)
        {
            this._underlyingInstrumentId = underlyingInstrumentId;
        }

        /// <summary>
        /// Copies the base state through the base copy constructor, then the underlying id through
        /// the private assign helper, the same two-step order that Assign uses.
        /// </summary>
        public DerivedInstrumentMetadata(DerivedInstrumentMetadata obj) : base(obj)
        {
            this.assign(obj);
        }

        /// <summary>
        /// The base constructor consumes the counted block that Serialize wrote around the base
        /// bytes. The underlying id is then read from the outer reader, which is positioned just
        /// past that block.
        /// </summary>
        public DerivedInstrumentMetadata(byte version, IBitReader reader) : base(version, reader.GetCountedReader())
        {
            this.deserialize(reader);
        }

        /// <summary>
        /// Holds SyncRoot during the copy so that a concurrent Assign or Deserialize on this object
        /// cannot leave the clone with a mix of old and new values.
        /// </summary>
        public override object Clone()
        {
            lock (this.SyncRoot)
            {
                return new DerivedInstrumentMetadata(this);
            }
        }

        public override void Deserialize(byte version, IBitReader reader)
        {
            lock (this.SyncRoot)
            {
                // Reads the counted base block first because Serialize writes it first. Swapping
                // these two calls would read the underlying id from the wrong bytes.
                base.Deserialize(version, reader.GetCountedReader());
                this.deserialize(reader);
            }
        }

        private void deserialize(IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");
            // The id was written as a ulong cast from int, and the cast back to int restores the
            // stored value.
            this._underlyingInstrumentId = (int) reader.ReadVarByteULong();
        }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }
            DerivedInstrumentMetadata metadata = obj as DerivedInstrumentMetadata;
            if (metadata == null)
            {
                return false;
            }
            if (this._underlyingInstrumentId != metadata._underlyingInstrumentId)
            {
                return false;
            }
            return true;
        }

        public override IBitWriter Serialize(byte version)
        {
            lock (this.SyncRoot)
            {
                IBitWriter writer = new BitWriter();
                // The base bytes go in as a counted array so that the reader can use
                // GetCountedReader to stop the base part at exactly that length.
                writer.WriteCountedByteArray(base.Serialize(version).Bytes);
                this.serialize(writer);
                return writer;
            }
        }

        private void serialize(IBitWriter writer)
        {
            // Must stay after the base block and match the variable-length read in deserialize.
            writer.WriteVarByteULong((ulong) this._underlyingInstrumentId);
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(DerivedInstrumentMetadata)).AppendBase(base.ToString()).Append("UnderlyingInstrumentId", (object) this._underlyingInstrumentId).ToString();
        }

        public override void Assign(object obj)
        {
            lock (this.SyncRoot)
            {
                base.Assign(obj);
                // base.Assign runs before the cast. If obj is not a DerivedInstrumentMetadata, the
                // cast throws InvalidCastException after the base fields have already been
                // overwritten.
                this.assign((DerivedInstrumentMetadata) obj);
            }
        }

        private void assign(DerivedInstrumentMetadata obj)
        {
            this._underlyingInstrumentId = obj._underlyingInstrumentId;
        }

        public int UnderlyingInstrumentId
        {
            get
            {
                return this._underlyingInstrumentId;
            }
            // Only subclasses can change the id after construction. Outside callers go through
            // Assign or Deserialize.
            protected set
            {
                this._underlyingInstrumentId = value;
            }
        }
    }
}
