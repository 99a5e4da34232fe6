/*
 * Gives each metadata entity subtype the byte code of a MarketObjectSubtype member, so a value of
 * this enum and its MarketObjectSubtype source hold the same byte and convert by a cast.
 */
using QUAREVIA.Market.Domain.Data;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    /// <summary>
    /// Subtypes of the metadata entities the IMS sends (<see cref="Framework.Domain.DataContract.MessageType.EntityMetadata"/>).
    /// </summary>
    public enum EntityMetadataType : byte
    {
        InstrumentMetadata = (byte)MarketObjectSubtype.InstrumentMetadata,
        DerivedInstrumentMetadata = (byte)MarketObjectSubtype.DerivedInstrumentMetadata,
        FutureInstrumentMetadata = (byte)MarketObjectSubtype.FutureInstrumentMetadata,
        OptionInstrumentMetadata = (byte)MarketObjectSubtype.OptionInstrumentMetadata,
        CommoditySessionMetadata = (byte)MarketObjectSubtype.CommoditySessionMetadata,
        CommodityMetadata = (byte)MarketObjectSubtype.CommodityMetadata,
        OptionCommodityMetadata = (byte)MarketObjectSubtype.OptionCommodityMetadata,
        OptionSeriesMetadata = (byte)MarketObjectSubtype.OptionSeriesMetadata,
        ExchangeMetadata = (byte)MarketObjectSubtype.ExchangeMetadata,
        CurrencyMetadata = (byte)MarketObjectSubtype.CurrencyMetadata,
        MarketIdentifierMetadata = (byte)MarketObjectSubtype.MarketIdentifierMetadata,
        /// <summary>
        /// This name differs from its source: CommodityHolidayGroup takes the code of
        /// CommodityHolidayMetadata.
        /// </summary>
        CommodityHolidayGroup = (byte)MarketObjectSubtype.CommodityHolidayMetadata,
    }
}
