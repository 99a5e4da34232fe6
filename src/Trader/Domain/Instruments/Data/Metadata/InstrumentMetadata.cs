/*
 * Describes one instrument, identified by InstrumentID: its names, tick data, currency, scales and
 * commodity-level fields. Subclasses override Expired and the CanHaveOte, CanHaveMvo and
 * CanHaveUpl flags, which all default to false here. A commodity change does not alter an existing
 * instance. Instead, UpdateCommodityMetadata returns a copy with the commodity fields replaced,
 * and Equals decides whether that copy is a change. Equality needs the same runtime type and all
 * compared fields equal, while the hash uses the ID alone.
 */
using System;
using QUAREVIA.Framework.Domain.Data;
using System.Diagnostics.CodeAnalysis;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.Domain.Instruments.Data.Communication;

namespace QUAREVIA.Trader.Domain.Instruments.Data.Metadata
{
    /// <summary>
    /// The debugger shows the display name and ID instead of the full ToString output.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{DisplayName}, {InstrumentID}")]
    public class InstrumentMetadata : IEquatable<InstrumentMetadata>
    {
        public const int UNDEFINED_INVARIANT_ID = int.MinValue;
        public const int UNDEFINED_CONTRACT_NUMBER = int.MinValue;

        /// <summary>
        /// Kept private and exposed read-only through CommodityId. It changes only when
        /// UpdateCommodityMetadata builds a new instance.
        /// </summary>
        private readonly int _commodityId;
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Class needs public fields for building Metedata Dictionaries")]
        public readonly int ExchangeId;
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Class needs public fields for being automappeed from WCF contracts")]
        public readonly int InstrumentID;
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Class needs public fields for building Metedata Dictionaries")]
        public readonly int InvariantID;
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Class needs public fields for being automappeed from WCF contracts")]
        public readonly uint ContractNumber;
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Class needs public fields for being automappeed from WCF contracts")]
        public readonly string FullNameInGatewayFormat;
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Class needs public fields for being automappeed from WCF contracts")]
        public readonly string DisplayName;
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Class needs public fields for being automappeed from WCF contracts")]
        public readonly string Currency;
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Class needs public fields for being automappeed from WCF contracts")]
        public readonly ScaledPrice MinTickSize;
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Class needs public fields for being automappeed from WCF contracts")]
        public readonly ScaledPrice TickValue;
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Class needs public fields for being automappeed from WCF contracts")]
        public readonly string Description;
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Class needs public fields for being automappeed from WCF contracts")]
        public readonly HighLowRule HighLowRule = Metadata.HighLowRule.NoBidHighOrAskLow;
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Class needs public fields for being automappeed from WCF contracts")]
        public readonly InstrumentType InstrumentType;
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Class needs public fields for being automappeed from WCF contracts")]
        public readonly bool IsDomAllowed;

        /// <summary>
        /// Unlike the readonly fields above, this field and ContractVolumeForToday can be
        /// reassigned after construction. Equals compares both, and UpdateCommodityMetadata takes
        /// both from the commodity data.
        /// </summary>
        public bool PriceCanBeNegative;

        public bool ContractVolumeForToday;

        #region ctors

        /// <summary>
        /// The only constructor that assigns fields; every other construction path, subclasses
        /// included, ends here. Because it is internal, code outside this assembly can't build an
        /// instance directly from field values.
        /// </summary>
        internal InstrumentMetadata(int instrumentId, int invariantId, uint contractNumber, string fullNameInGatewayFormat, string displayName, string description, ScaledPrice minTickSize, ScaledPrice tickValue, string currency, HighLowRule highLowRule, InstrumentType instrumentType, bool priceCanBeNegative, bool contractVolumeForToday, int displayScaleFromGateway, DisplayScale displayScaleFromMetadata, bool isDomAllowed, int exchangeId, int commodityId)
        {
            InstrumentType = instrumentType;
            InstrumentID = instrumentId;
            InvariantID = invariantId;
            ContractNumber = contractNumber;
            ExchangeId = exchangeId;
            _commodityId = commodityId;
            FullNameInGatewayFormat = fullNameInGatewayFormat;
            DisplayName = displayName;
            Description = description;
            TickValue = tickValue;
            Currency = currency;
            HighLowRule = highLowRule;
            PriceCanBeNegative = priceCanBeNegative;
            ContractVolumeForToday = contractVolumeForToday;
            IsDomAllowed = isDomAllowed;
            MinTickSize = minTickSize;
            // The gateway scale and the metadata-format scale are stored separately, and Equals
            // compares both.
            PriceScale = displayScaleFromGateway;
            PriceScaleInMetadataFormat = displayScaleFromMetadata;
        }

        /// <summary>
        /// Copies every base field from another instance, so subclasses can wrap an existing
        /// object. When given a subclass instance, it copies only the base part.
        /// </summary>
        protected InstrumentMetadata(InstrumentMetadata instrumentMetadata)
            : this(instrumentMetadata.InstrumentID, instrumentMetadata.InvariantID, instrumentMetadata.ContractNumber, instrumentMetadata.FullNameInGatewayFormat, instrumentMetadata.DisplayName, instrumentMetadata.Description,
                instrumentMetadata.MinTickSize, instrumentMetadata.TickValue, instrumentMetadata.Currency, instrumentMetadata.HighLowRule, instrumentMetadata.InstrumentType, instrumentMetadata.PriceCanBeNegative,
                instrumentMetadata.ContractVolumeForToday, instrumentMetadata.PriceScale, instrumentMetadata.PriceScaleInMetadataFormat, instrumentMetadata.IsDomAllowed,
                instrumentMetadata.ExchangeId, instrumentMetadata.CommodityId) { }

        #endregion

        /// <summary>
        /// Base instruments never expire. DerivedInstrumentMetadata overrides this with a date
        /// check.
        /// </summary>
        public virtual bool Expired
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// False here. Futures always return true, and options return true only when they are
        /// future-style.
        /// </summary>
        public virtual bool CanHaveOte
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Options override this property and CanHaveUpl to return true when they are not
        /// future-style. For an option, either OTE applies or these two apply, never both.
        /// </summary>
        public virtual bool CanHaveMvo
        {
            get
            {
                return false;
            }
        }

        public virtual bool CanHaveUpl
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Set only by the constructor, from the display scale the gateway supplies.
        /// </summary>
        public int PriceScale
        {
            get; private set;
        }

        public int CommodityId
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return _commodityId;
            }
        }

        public DisplayScale PriceScaleInMetadataFormat
        {
            get; private set;
        }

        /// <summary>
        /// Builds a new instance of the base type. It keeps the instrument-level fields and takes
        /// PriceCanBeNegative, ContractVolumeForToday, IsDomAllowed, ExchangeId and CommodityId
        /// from the commodity. Subclasses override this to wrap the result in their own type again,
        /// because Equals rejects differing runtime types and the cache would otherwise see every
        /// instance as changed.
        /// </summary>
        internal virtual InstrumentMetadata UpdateCommodityMetadata(ICommodityMetadata commodityMetadata)
        {
            return new InstrumentMetadata(InstrumentID, InvariantID,ContractNumber, FullNameInGatewayFormat, DisplayName, Description,
                MinTickSize, TickValue, Currency, HighLowRule, InstrumentType, commodityMetadata.PriceCanBeNegative,
                commodityMetadata.ContractVolumeForToday, PriceScale, PriceScaleInMetadataFormat, commodityMetadata.IsDomAllowed,
                commodityMetadata.ExchangeId, commodityMetadata.CommodityId);
        }

        #region Overrides of Object

        public override string ToString()
        {
            // Lists every field by name. Subclasses nest this output inside their own through
            // AppendBase.
            return new ToStringUtility(typeof(InstrumentMetadata))
                .Append("InstrumentID", InstrumentID)
                .Append("InvariantID", InvariantID)
                .Append("ContractNumber", ContractNumber)
                .Append("FullNameInGatewayFormat", FullNameInGatewayFormat)
                .Append("DisplayName", DisplayName)
                .Append("Description", Description)
                .Append("MinTickSize", MinTickSize)
                .Append("TickValue", TickValue)
                .Append("Currency", Currency)
                .Append("HighLowRule", HighLowRule)
                .Append("InstrumentType", InstrumentType)
                .Append("PriceCanBeNegative", PriceCanBeNegative)
                .Append("ContractVolumeForToday", ContractVolumeForToday)
                .Append("PriceScale", PriceScale)
                .Append("PriceScaleInMetadataFormat", PriceScaleInMetadataFormat)
                .Append("IsDomAllowed", IsDomAllowed)
                .Append("ExchangeId", ExchangeId)
                .Append("CommodityId", CommodityId)
                .ToString();
        }

        /// <summary>
        /// The runtime type check runs before the field comparison, so subclass overrides can cast
        /// the argument without a type test.
        /// </summary>
        public virtual bool Equals(InstrumentMetadata other)
        {
            if(other == null)
                return false;
            if(ReferenceEquals(this, other))
                return true;
            if(GetType() != other.GetType())
                return false;

            // Every field must match. A field added to the class but not to this comparison would
            // make the cache treat an update that changes only that field as no change.
            return InstrumentID == other.InstrumentID
                && InvariantID == other.InvariantID && ContractNumber == other.ContractNumber
                && FullNameInGatewayFormat == other.FullNameInGatewayFormat && DisplayName == other.DisplayName
                && Description == other.Description && MinTickSize == other.MinTickSize
                && TickValue == other.TickValue && Currency == other.Currency
                && HighLowRule == other.HighLowRule && InstrumentType == other.InstrumentType
                && PriceCanBeNegative == other.PriceCanBeNegative && ContractVolumeForToday == other.ContractVolumeForToday
                && PriceScale == other.PriceScale && PriceScaleInMetadataFormat == other.PriceScaleInMetadataFormat
                && IsDomAllowed == other.IsDomAllowed && ExchangeId == other.ExchangeId && CommodityId == other.CommodityId;
        }

        public override int GetHashCode()
        {
            // The hash uses only the ID, which equal instances always share, so it stays
            // consistent with Equals.
            return InstrumentID.GetHashCode();
        }

        #endregion
    }
}
