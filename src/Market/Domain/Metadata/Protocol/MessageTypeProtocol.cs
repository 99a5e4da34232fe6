/*
 * Numbers the dialogue message subtypes with the byte codes of MarketObjectSubtype, so a value
 * here and its MarketObjectSubtype source hold the same byte and convert by a cast. Most requests
 * have a matching response member. OptionListMetadataRequest, CommoditySessionMetadataRequest and
 * InstrumentBusinessTypeRequest have no response member in this enum.
 */
using QUAREVIA.Market.Domain.Data;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    /// <summary>
    /// Subtypes of the MessageType.EntityMetadata dialogue messages with the IMS (the codes of MarketObjectSubtype).
    /// </summary>
    public enum MessageTypeProtocol : byte
    {
        InstrumentResolutionRequest = (byte)MarketObjectSubtype.InstrumentResolutionRequest,
        InstrumentResolutionResponse = (byte)MarketObjectSubtype.InstrumentResolutionResponse,
        SubscriptionRequest = (byte)MarketObjectSubtype.SubscriptionRequest,
        SubscriptionResponse = (byte)MarketObjectSubtype.SubscriptionResponse,
        InstrumentListRequest = (byte)MarketObjectSubtype.InstrumentListRequest,
        InstrumentListResponse = (byte)MarketObjectSubtype.InstrumentListResponse,
        OptionListMetadataRequest = (byte)MarketObjectSubtype.OptionListMetadataRequest,
        /// <summary>
        /// The name differs from its source: it takes the MetadataContainer code.
        /// </summary>
        EntityMetadataContainer = (byte)MarketObjectSubtype.MetadataContainer,
        BatchInstrumentResolutionRequest = (byte)MarketObjectSubtype.BatchInstrumentResolutionRequest,
        BatchInstrumentResolutionResponse = (byte)MarketObjectSubtype.BatchInstrumentResolutionResponse,
        SearchConditionsRequest = (byte)MarketObjectSubtype.SearchConditionsRequest,
        SearchConditionsResponse = (byte)MarketObjectSubtype.SearchConditionsResponse,
        SymbolSearchRequest = (byte)MarketObjectSubtype.SymbolSearchRequest,
        SymbolSearchResponse = (byte)MarketObjectSubtype.SymbolSearchResponse,
        /// <summary>
        /// The logon members take the codes of the LoginRequest and LoginResponse sources.
        /// </summary>
        LogonRequest = (byte)MarketObjectSubtype.LoginRequest,
        LogonResponse = (byte)MarketObjectSubtype.LoginResponse,
        MetadataRequest = (byte)MarketObjectSubtype.MetadataRequest,
        MetadataResponse = (byte)MarketObjectSubtype.MetadataResponse,
        CommoditySessionMetadataRequest = (byte)MarketObjectSubtype.CommoditySessionMetadataRequest,
        DialectUserInterfaceRequest = (byte)MarketObjectSubtype.DialectUserInterfaceRequest,
        DialectUserInterfaceResponse = (byte)MarketObjectSubtype.DialectUserInterfaceResponse,
        InstrumentBusinessTypeRequest = (byte)MarketObjectSubtype.InstrumentBusinessTypeRequest,
    }
}
