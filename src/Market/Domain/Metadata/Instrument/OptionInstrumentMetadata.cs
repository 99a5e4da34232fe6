using System;

using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;
#pragma warning disable 1591

namespace QUAREVIA.Market.Domain.Metadata.Instrument
{
    /// <summary>
    /// Set of fields that provide instrument metadata that is not crucial for the most of client applications.
    /// QUAREVIA exact protocol.
    /// </summary>
    public class OptionInstrumentMetadata : BaseOptionInstrumentMetadata, IOptionInstrumentMetadata
    {
        #region Private members

        private double _strikePrice;

        private Int32 _symbolicStrike;

        private DisplayScale _strikePriceScale;

        /// <summary>
        /// Stays INVALID_TIME when a stream lacks the scale and expiration fields, because
        /// deserialize then leaves it untouched.
        /// </summary>
        private DateTime _expirationDateTime = QUAREVIAEpoch.INVALID_TIME;
        #endregion

        #region Public properties
        /// <summary>
        /// Initializes a new instance of the <see cref="OptionInstrumentMetadata" /> class.
        /// </summary>
        /// <param name="instrumentId">The instrument id.</param>
        /// <param name="fullName">The full name.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="description">The description.</param>
        /// <param name="highLowRule">The high low rule.</param>
        /// <param name="instrumentType">Type of the instrument.</param>
        /// <param name="exchangeInstrumentName">Name of the exchange instrument.</param>
        /// <param name="canTransmit">if set to <c>true</c> [can transmit].</param>
        /// <param name="instrumentFamily">The instrument family.</param>
        /// <param name="commodity">The commodity.</param>
        /// <param name="invariantId">The invariant id.</param>
        /// <param name="contractNumber">The contract number.</param>
        /// <param name="contractScale">The contract scale.</param>
        /// <param name="gatewayInstrumentName">Name of the gateway instrument.</param>
        /// <param name="extendedDescription">The extended description.</param>
        /// <param name="cSpecType">Type of the c spec.</param>
        /// <param name="cSpecTypeCode">The c spec type code.</param>
        /// <param name="underlyingInstrumentId">Underlying instrument key</param>
        /// <param name="optionSeries">Option series of instrument</param>
        /// <param name="calculatedTickSize">Calculated tick size</param>
        /// <param name="calculatedDailySettlementTickSize">Calculated daily settlement tick size</param>
        /// <param name="symbolPrefixId">SymbolPrefix Id</param>
        /// <param name="instrumentTickerPlantType">Indicator if instrument is Put or Call one.</param>
        /// <param name="currencyId1">Contract Currency </param>
        /// <param name="currencyId2">Price Currency</param>
        /// <param name="strikePriceScale">Strike price scale</param>
        /// <param name="expirationDateTime">Expiration date/ time</param>
        /// <param name="marketStatusGroup">Market Status Id Group</param>
        /// <param name="isMarketStatusSupported">Is Market State Supported</param>
        /// <param name="firstTradableDate">First tradable date</param>
        /// <param name="lastTradableDate">Last tradable date</param>
        /// <param name="instrumentBusinessType">Instrument business type (not tradable, spot etc.)</param>
        /// <param name="cfiCode">ISO 10962</param>
        /// <param name="instrumentISIN">ISIN at the level of Instrument</param>
        /// <param name="iSIN">ISIN (actual).</param>
        /// <param name="doubleQuotesFromInstrumentKey">Last sibling instrument of DoubleQuotes (CME), to which quotations should be redirected.</param>
        /// <param name="listId">Origin of the Contract Spec (List_Id) as per CBOT/CME nomenclature information 
        /// (0 - CBOT_FUTURE, 1 - CBOT_OPTION, 2 - CME_FUTURE, 3 - CME_OPTION, 4 - NYBOT_FUTURE, 5 - NYBOT_OPTION, 
        /// 6 - CBOT_MINI_FUTURE, 7 - CME_MINI_FUTURE)</param>
        public OptionInstrumentMetadata(Int32 instrumentId
            , String fullName
            , String displayName
            , String description
            , HighLowRule highLowRule
            , InstrumentType instrumentType
            , String exchangeInstrumentName
            , bool canTransmit
            , String instrumentFamily
            , ICommodityMetadata commodity
            , Int32? invariantId
            , Int32? contractNumber
            , DisplayScale contractScale
            , String gatewayInstrumentName
            , String extendedDescription
            , CSpecType? cSpecType
            , String cSpecTypeCode
            , Int32 underlyingInstrumentId
            , IOptionSeriesMetadata optionSeries
            , double strikePrice
            , Int32 symbolicStrike
            , double calculatedTickSize
            , double calculatedDailySettlementTickSize
            , Int32? symbolPrefixId
            , InstrumentTickerPlantType instrumentTickerPlantType
            , Int32? currencyId1
            , Int32? currencyId2
            , DisplayScale strikePriceScale
            , DateTime expirationDateTime
            , byte[] marketStatusGroup
            , bool isMarketStatusSupported
            , DateTime firstTradableDate
            , DateTime lastTradableDate
            , Int16 instrumentBusinessType
            , String cfiCode
            , String instrumentISIN
            , String iSIN
            , Int32? doubleQuotesFromInstrumentKey
            , Int32? listId)
            : base(instrumentId, fullName, displayName, description, highLowRule, instrumentType, exchangeInstrumentName
                , canTransmit, instrumentFamily, commodity, invariantId, contractNumber, contractScale,
                gatewayInstrumentName, extendedDescription, cSpecType, cSpecTypeCode, underlyingInstrumentId,
                optionSeries, calculatedTickSize, calculatedDailySettlementTickSize, symbolPrefixId,
                instrumentTickerPlantType, currencyId1, currencyId2, marketStatusGroup, isMarketStatusSupported
                , firstTradableDate, lastTradableDate, instrumentBusinessType, cfiCode, instrumentISIN, iSIN,
                doubleQuotesFromInstrumentKey, listId)
        {
            // The strike and expiration fields belong only to this class; the base constructor
            // never receives them.
            _strikePrice = strikePrice;
            _symbolicStrike = symbolicStrike;
            _strikePriceScale = strikePriceScale;
            _expirationDateTime = expirationDateTime;
        }
        public OptionInstrumentMetadata(Int32 instrumentId
            , String fullName
            , String displayName
            , String description
            , HighLowRule highLowRule
            , InstrumentType instrumentType
            , String exchangeInstrumentName
            , bool canTransmit
            , String instrumentFamily
            , Int32 commodityId
            , Int32? invariantId
            , Int32? contractNumber
            , DisplayScale contractScale
            , String gatewayInstrumentName
            , String extendedDescription
            , CSpecType? cSpecType
            , String cSpecTypeCode
            , Int32 underlyingInstrumentId
            , Int32 optionSeriesId
            , double strikePrice
            , Int32 symbolicStrike
            , double calculatedTickSize
            , double calculatedDailySettlementTickSize
            , Int32? symbolPrefixId
            , String symbolPrefix
            , String bondAliasName
            , String bondAliasDescription
            , double couponRate
            , DateTime? maturityDate
            , bool isBenchmark
            , InstrumentTickerPlantType instrumentTickerPlantType
            , Int32? currencyId1
            , Int32? currencyId2
            , DisplayScale strikePriceScale
            , DateTime expirationDateTime
            , byte[] marketStatusGroup
            , bool isMarketStatusSupported
            , DateTime firstTradableDate
            , DateTime lastTradableDate
            , Int16 instrumentBusinessType
            , String cfiCode
            , String instrumentISIN
            , String iSIN
            , Int32? doubleQuotesFromInstrumentKey
            , Int32? listId)
            : base(instrumentId, fullName, displayName, description, highLowRule, instrumentType, exchangeInstrumentName
                , canTransmit, instrumentFamily, commodityId, invariantId, contractNumber, contractScale,
                gatewayInstrumentName, extendedDescription, cSpecType, cSpecTypeCode, underlyingInstrumentId, optionSeriesId,
                calculatedTickSize, calculatedDailySettlementTickSize, symbolPrefixId, symbolPrefix, bondAliasName
                , bondAliasDescription, couponRate, maturityDate, isBenchmark, instrumentTickerPlantType,
                currencyId1,
                currencyId2, marketStatusGroup, isMarketStatusSupported
                , firstTradableDate, lastTradableDate, instrumentBusinessType, cfiCode, instrumentISIN, iSIN,
                doubleQuotesFromInstrumentKey, listId)
        {
            _strikePrice = strikePrice;
            _symbolicStrike = symbolicStrike;
            _strikePriceScale = strikePriceScale;
            _expirationDateTime = expirationDateTime;
        }
        /// <summary>
        /// Copy constructor
        /// </summary>
        public OptionInstrumentMetadata(OptionInstrumentMetadata obj)
            : base(obj)
        {
            // Copies obj's fields without taking obj's lock; Clone holds the lock around this
            // call.
            assign(obj);
        }

        /// <summary>
        /// The base reads from a counted sub-reader so it consumes only its own block; this class's
        /// fields follow it, matching Serialize.
        /// </summary>
        public OptionInstrumentMetadata(byte version, IBitReader reader)
            : base(version, reader.GetCountedReader())
        {

            deserialize(reader);
        }

        /// <summary>
        /// Gets the Option Type.
        /// </summary>
        /// <value>The option type.</value>
        public OptionType OptionType
        {
            get
            {
                // Any instrument type other than Call, including non-option types, reports Put.
                return this.InstrumentType == InstrumentType.Call ? OptionType.Call : OptionType.Put;
            }
        }
        /// <summary>
        /// Gets the Strike Price.
        /// </summary>
        /// <value>The strike price.</value>
        public double StrikePrice
        {
            get { return _strikePrice; }
        }
        /// <summary>
        /// Gets the Symbolic Strike.
        /// </summary>
        /// <value>The symbolic strike.</value>
        public Int32 SymbolicStrike
        {
            get { return _symbolicStrike; }
        }
        /// <summary>
        /// Gets the Strike Price Scale.
        /// </summary>
        /// <value>The strike price scale.</value>
        public DisplayScale StrikePriceScale
        {
            get { return _strikePriceScale; }
        }

        /// <summary>
        /// Gets / sets the Expiration date (and time).
        /// </summary>
        /// <value>The expiration date time.</value>
        public override DateTime ExpirationDateTime
        {
            get { return _expirationDateTime; }
            set { _expirationDateTime = value; }
        }
        /// <summary>
        /// Gets the option's expiration date. This value returns the portion of the
        /// properly value that is only the date and not the Greenwich Mean Time hour/min/seconds/milliseconds portion.
        /// </summary>
        /// <value>The expiration date.</value>
        public override DateTime ExpirationDate
        {
            // Drops the time of day, so two expirations on the same day match here even when
            // Equals, which compares the full value, says they differ.
            get { return _expirationDateTime.Date; }
        }

        /// <summary>
        /// Update Option Series fields
        /// </summary>        
        /// <param name="optionSeriesMetadata"> Option series metadata</param>
        public void UpdateOptionSeriesFields(IOptionSeriesMetadata optionSeriesMetadata)
        {
            // A null series is ignored and every field stays as it was.
            if (optionSeriesMetadata != null)
            {
                // All fields change under SyncRoot, so Serialize, Clone and Assign never see a
                // half-updated set.
                lock (SyncRoot)
                {
                    _strikePriceScale = optionSeriesMetadata.StrikePriceScale;
                    this.UnderlyingInstrumentId = optionSeriesMetadata.DerivedFromInstrumentKey;
                    this.ExpirationDateTime = optionSeriesMetadata.ExpirationDateTime;
                    this.SymbolPrefixId = optionSeriesMetadata.SymbolPrefixKey;
                    this.QUAREVIASymbolPrefix = optionSeriesMetadata.QUAREVIASymbolPrefix;

                    // The name is the series name with underscores turned into spaces, then P or C
                    // and the symbolic strike: "AB_X" with strike 1250 gives "AB X P1250". Other
                    // plant types keep their name, and the series names must not be null.
                    if (this.InstrumentTickerPlantType == InstrumentTickerPlantType.Put)
                    {
                        this.ExchangeInstrumentName = optionSeriesMetadata.ExchangePutsName.Replace("_", " ") + " P" +
                            _symbolicStrike;
                    }
                    else if (this.InstrumentTickerPlantType == InstrumentTickerPlantType.Call)
                    {
                        this.ExchangeInstrumentName = optionSeriesMetadata.ExchangeCallsName.Replace("_", " ") + " C" +
                            _symbolicStrike;
                    }
                    // Runs last and inside the same lock. Monitor locks are re-entrant, so its own
                    // lock on SyncRoot does not block.
                    CalculateISIN();
                }
            }
        }
        /// <summary>
        /// Layout: the base bytes as a counted array, then the strike double, symbolic strike, byte
        /// alignment, scale and date. Deserialize reads the same order, so changing one means
        /// changing both.
        /// </summary>
        public override IBitWriter Serialize(byte version)
        {
            lock (SyncRoot)
            {
                IBitWriter instrumentMetadata = new BitWriter();
                // write the base class
                instrumentMetadata.WriteCountedByteArray(base.Serialize(version).Bytes);

                // now write this version's instrument metadata fields
                serialize(instrumentMetadata);
                return instrumentMetadata;
            }
        }
        /// <summary>
        /// Reads in the order Serialize writes: the counted base block first, then this class's
        /// fields.
        /// </summary>
        public override void Deserialize(byte version, IBitReader reader)
        {
            lock (SyncRoot)
            {
                // read the base class
                base.Deserialize(version, reader.GetCountedReader());

                // now read this version's instrument metadata fields
                deserialize(reader);
            }
        }

        private void serialize(IBitWriter writer)
        {
            // write the optional info
            writer.WriteDouble(this._strikePrice);
            writer.WriteVarByteLong(_symbolicStrike);
            writer.Align();
            writer.WriteVarByteULong((UInt64)_strikePriceScale);
            // Only the date is written, so a time of day does not survive a round trip.
            writer.WriteQUAREVIADate(_expirationDateTime.Date);
        }

        private void deserialize(IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");
            // read the optional props
            _strikePrice = reader.ReadDouble();
            _symbolicStrike = (Int32)reader.ReadVarByteLong();
            // Matches the writer's Align after the symbolic strike; without it the scale would be
            // read from the wrong bit offset.
            reader.Align();

            // might have pre 6.2 CEP where option metadata was't serialized.
            if (reader.AvailableBits > 0)
            {
                // When the stream ends here, Deserialize keeps the previous scale and expiration.
                // A new object keeps the default scale and INVALID_TIME.
                _strikePriceScale = (DisplayScale)reader.ReadVarByteULong();
                _expirationDateTime = reader.ReadQUAREVIADate();
            }
        }
        /// <summary>
        /// Create new object from obj
        /// </summary>
        public override void Assign(object obj)
        {
            lock (SyncRoot)
            {
                base.Assign(obj);
                // obj must be an OptionInstrumentMetadata, or the cast throws
                // InvalidCastException.
                assign((OptionInstrumentMetadata)obj);
            }
        }
        private void assign(OptionInstrumentMetadata obj)
        {
            _strikePrice = obj._strikePrice;
            _symbolicStrike = obj._symbolicStrike;
            _strikePriceScale = obj._strikePriceScale;
            // Reads expiration through the virtual property, so a subclass override of
            // ExpirationDateTime decides the copied value.
            _expirationDateTime = obj.ExpirationDateTime;
        }
        /// <summary>
        /// A shallow copy
        /// </summary>
        public override object Clone()
        {
            lock (SyncRoot)
                return new OptionInstrumentMetadata(this);
        }
        public override string ToString()
        {
            return new ToStringUtility(typeof(OptionInstrumentMetadata))
                .AppendBase(base.ToString())
                .Append("OptionType", OptionType)
                .Append("StrikePrice", _strikePrice)
                .Append("SymbolicStrike", _symbolicStrike)
                .Append("StrikePriceScale", _strikePriceScale)
                .Append("ExpirationDateTime", _expirationDateTime)
                .ToString();
        }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }

            OptionInstrumentMetadata that = obj as OptionInstrumentMetadata;
            if (that == null)
                return false;

            // Doubles are compared exactly, so strikes that differ only by rounding make the
            // objects unequal.
            if (OptionType != that.OptionType) return false;
            if (_strikePrice != that._strikePrice) return false;
            if (_symbolicStrike != that._symbolicStrike) return false;
            if (_strikePriceScale != that._strikePriceScale) return false;
            if (_expirationDateTime != that._expirationDateTime) return false;

            return true;
        }

        /// <summary>
        /// Precedence: instrument ISIN, then option series ISIN, then commodity ISIN. ISIN ends as
        /// String.Empty, never null, when all three are empty.
        /// </summary>
        public override void CalculateISIN()
        {
            lock (SyncRoot)
            {
                // instrument ISIN
                if (!String.IsNullOrEmpty(InstrumentISIN))
                {
                    ISIN = InstrumentISIN;
                    return;
                }

                // if instrument ISIN is empty, we should try get ISIN from series.
                if (OptionSeries != null && !String.IsNullOrEmpty(OptionSeries.ISIN))
                {
                    ISIN = OptionSeries.ISIN;
                    return;
                }

                // instrument ISIN and series ISIN are empty, we should try get ISIN from commodity
                if (Commodity != null && !String.IsNullOrEmpty(Commodity.ISIN))
                {
                    ISIN = Commodity.ISIN;
                    return;
                }

                // if nothing is found, set empty string
                ISIN = String.Empty;
            }
        }

        #endregion
    }
}
