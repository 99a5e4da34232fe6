/*
 * Holds the metadata for an option instrument. It adds an option series id to the
 * derived-instrument state, and it can also hold the option series object itself. To serialize,
 * the base payload is written as a counted byte array and the series id follows it.
 * Deserialization reads the two parts back in the same order. When the object is built from a bare
 * id or deserialized, the series object stays null until SetOptionSeries attaches it. Expiry uses
 * the series' expiration date once a series is attached. Clone, Serialize, Deserialize, Assign and
 * SetOptionSeries each run under the inherited SyncRoot lock.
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

    public class BaseOptionInstrumentMetadata : DerivedInstrumentMetadata, IBaseOptionInstrumentMetadata, IDerivedInstrumentMetadata, IInstrumentMetadata, ISerializable, IAssignable, ICloneable
    {
        /// <summary>
        /// The id is serialized, copied and compared in Equals. It can be set even while
        /// _optionSeries is null.
        /// </summary>
        private int _optionSeriesId;
        /// <summary>
        /// The series object is never serialized and is not compared in Equals. After
        /// deserialization it is null until SetOptionSeries is called.
        /// </summary>
        private IOptionSeriesMetadata _optionSeries;

        /// <summary>
        /// The id is taken from the series through SetOptionSeries. If optionSeries is null, the id
        /// keeps the int default of 0.
        /// </summary>
        public BaseOptionInstrumentMetadata(int instrumentId, string fullName, string displayName, string description, HighLowRule highLowRule, InstrumentType instrumentType, string exchangeInstrumentName, bool canTransmit, string instrumentFamily, ICommodityMetadata commodity, int? invariantId, int? contractNumber, DisplayScale contractScale, string gatewayInstrumentName, string extendedDescription, CSpecType? cSpecType, string cSpecTypeCode, int underlyingInstrumentId, IOptionSeriesMetadata optionSeries, double calculatedTickSize, double calculatedDailySettlementTickSize, int? symbolPrefixId, InstrumentTickerPlantType instrumentTickerPlantType, int? currencyId1, int? currencyId2, byte[] marketStatusGroup, bool isMarketStatusSupported, DateTime firstTradableDate, DateTime lastTradableDate, short instrumentBusinessType, string cfiCode, string instrumentISIN, string iSIN, int? doubleQuotesFromInstrumentKey, int? listId) : base(instrumentId, fullName, displayName, description, highLowRule, instrumentType, exchangeInstrumentName, canTransmit, instrumentFamily, commodity, invariantId, contractNumber, contractScale, gatewayInstrumentName, extendedDescription, cSpecType, cSpecTypeCode, underlyingInstrumentId, calculatedTickSize, calculatedDailySettlementTickSize, symbolPrefixId, instrumentTickerPlantType, currencyId1, currencyId2, marketStatusGroup, isMarketStatusSupported, firstTradableDate, lastTradableDate, instrumentBusinessType, cfiCode, instrumentISIN, iSIN, doubleQuotesFromInstrumentKey, listId)
        {
            this.SetOptionSeries(optionSeries);
        }

        /// <summary>
        /// This overload stores only the id. OptionSeries stays null until SetOptionSeries attaches
        /// an object.
        /// </summary>
        public BaseOptionInstrumentMetadata(int instrumentId, string fullName, string displayName, string description, HighLowRule highLowRule, InstrumentType instrumentType, string exchangeInstrumentName, bool canTransmit, string instrumentFamily, int commodityId, int? invariantId, int? contractNumber, DisplayScale contractScale, string gatewayInstrumentName, string extendedDescription, CSpecType? cSpecType, string cSpecTypeCode, int underlyingInstrumentId, int optionSeriesId, double calculatedTickSize, double calculatedDailySettlementTickSize, int? symbolPrefixId, string symbolPrefix, string bondAliasName, string bondAliasDescription, double couponRate, DateTime? maturityDate, bool isBenchmark, InstrumentTickerPlantType instrumentTickerPlantType, int? currencyId1, int? currencyId2, byte[] marketStatusGroup, bool isMarketStatusSupported, DateTime firstTradableDate, DateTime lastTradableDate, short instrumentBusinessType, string cfiCode, string instrumentISIN, string iSIN, int? doubleQuotesFromInstrumentKey, int? listId) : base(instrumentId, fullName, displayName, description, highLowRule, instrumentType, exchangeInstrumentName, canTransmit, instrumentFamily, commodityId, invariantId, contractNumber, contractScale, gatewayInstrumentName, extendedDescription, cSpecType, cSpecTypeCode, underlyingInstrumentId, calculatedTickSize, calculatedDailySettlementTickSize, symbolPrefixId, symbolPrefix, bondAliasName, bondAliasDescription, couponRate, maturityDate, isBenchmark, instrumentTickerPlantType, currencyId1, currencyId2, marketStatusGroup, isMarketStatusSupported, firstTradableDate, lastTradableDate, instrumentBusinessType, cfiCode, instrumentISIN, iSIN, doubleQuotesFromInstrumentKey, listId)
        {
            this._optionSeriesId = optionSeriesId;
        }

        /// <summary>
        /// The base copy constructor copies the inherited state first. Then assign copies the id
        /// and the same series reference, so the series object itself is not cloned.
        /// </summary>
        public BaseOptionInstrumentMetadata(BaseOptionInstrumentMetadata obj) : base(obj)
        {
            this.assign(obj);
        }

        /// <summary>
        /// The base reads its fields from the counted sub-reader, which matches the counted byte
        /// array that Serialize writes. The outer reader is then left positioned at the series id.
        /// </summary>
        public BaseOptionInstrumentMetadata(byte version, IBitReader reader) : base(version, reader.GetCountedReader())
        {
            this.deserialize(reader);
        }

        public override object Clone()
        {
            lock (this.SyncRoot)
            {
                return new BaseOptionInstrumentMetadata(this);
            }
        }

        public override void Deserialize(byte version, IBitReader reader)
        {
            lock (this.SyncRoot)
            {
                // The base part must be read through the counted reader before the id, mirroring
                // the order used in Serialize.
                base.Deserialize(version, reader.GetCountedReader());
                this.deserialize(reader);
            }
        }

        private void deserialize(IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");
            this._optionSeriesId = (int) reader.ReadVarByteULong();
        }

        public override bool Equals(object obj)
        {
            // Base equality is checked first. After that, only the series id is compared, so an
            // instance with an attached series equals one that holds just the same id.
            if (!base.Equals(obj))
            {
                return false;
            }
            BaseOptionInstrumentMetadata metadata = obj as BaseOptionInstrumentMetadata;
            if (metadata == null)
            {
                return false;
            }
            if (this._optionSeriesId != metadata._optionSeriesId)
            {
                return false;
            }
            return true;
        }

        public override bool IsExpired(DateTime currentUtcTime)
        {
            // The field is read once into a local, so a concurrent SetOptionSeries cannot change
            // it between the null check and its use.
            IOptionSeriesMetadata optionSeries = this._optionSeries;
            if (optionSeries == null)
            {
                return base.IsExpired(currentUtcTime);
            }
            // Only the calendar day of currentUtcTime is compared, and the instrument must be past
            // expiration and also unable to transmit. For example, on the expiration day itself
            // the first test is false, so the result is false. From the next day onward the result
            // is true only if CanTransmit is false.
            return ((currentUtcTime.Date > optionSeries.ExpirationDate) && !base.CanTransmit);
        }

        public override IBitWriter Serialize(byte version)
        {
            lock (this.SyncRoot)
            {
                IBitWriter writer = new BitWriter();
                // The base is serialized into its own writer, and its bytes are written with a
                // count. This lets a reader bound the base part and then find the id after it.
                writer.WriteCountedByteArray(base.Serialize(version).Bytes);
                this.serialize(writer);
                return writer;
            }
        }

        private void serialize(IBitWriter writer)
        {
            writer.WriteVarByteULong((ulong) this._optionSeriesId);
        }

        /// <summary>
        /// Passing null clears the series object but keeps the previously stored id.
        /// </summary>
        public void SetOptionSeries(IOptionSeriesMetadata optionSeries)
        {
            lock (this.SyncRoot)
            {
                this._optionSeries = optionSeries;
                if (optionSeries != null)
                {
                    this._optionSeriesId = this._optionSeries.OptionSeriesId;
                }
            }
        }

        public override string ToString()
        {
            // Only the id is shown, not the series object.
            return new ToStringUtility(typeof(BaseOptionInstrumentMetadata)).AppendBase(base.ToString()).Append("OptionSeriesId", (object) this._optionSeriesId).ToString();
        }

        public override void Assign(object obj)
        {
            lock (this.SyncRoot)
            {
                base.Assign(obj);
                // obj must be a BaseOptionInstrumentMetadata, because the cast throws otherwise.
                // When it does, base.Assign has already run.
                this.assign((BaseOptionInstrumentMetadata) obj);
            }
        }

        /// <summary>
        /// This takes no lock. It runs either from the copy constructor on a new object or from
        /// Assign, which already holds SyncRoot.
        /// </summary>
        private void assign(BaseOptionInstrumentMetadata obj)
        {
            this._optionSeriesId = obj._optionSeriesId;
            this._optionSeries = obj._optionSeries;
        }

        public int OptionSeriesId
        {
            get
            {
                return this._optionSeriesId;
            }
        }

        /// <summary>
        /// This returns null when the instance was built from an id or deserialized and
        /// SetOptionSeries has not been called since.
        /// </summary>
        public IOptionSeriesMetadata OptionSeries
        {
            get
            {
                return this._optionSeries;
            }
        }
    }
}
