/*
 * One startup routine that pairs each metadata message code with the concrete .NET type the
 * SerializationFactory uses for it. Every call passes a message category (EntityMetadata,
 * EntityMetadataUpdate or Session), a one-byte subtype code taken from a protocol enum, and a
 * type. Entity payloads, protocol request/response wrappers, updates, symbol search, login/logout,
 * user-interface and trading messages are registered in separate regions. Codes from
 * EntityMetadataType and MessageTypeProtocol are both registered under the EntityMetadata
 * category, so a byte value shared by those two enums would give two registrations for the same
 * category and code pair.
 */
using QUAREVIA.Framework.Domain.Data.Communication;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Instrument;
using QUAREVIA.Market.Domain.Metadata.Protocol;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;
using QUAREVIA.Market.Domain.Metadata.Sessions;
using QUAREVIA.Market.Domain.Metadata.Sessions.Interfaces;

namespace QUAREVIA.Market.Domain.Metadata
{
    /// <summary>
    /// Stateless and static. All work happens in RegisterMessages, which repeats one
    /// SerializationFactory.RegisterMessage call per message kind.
    /// </summary>
    public static class MessageRegistrator
    {
        /// <summary>
        /// Register messages to SerializationFactory
        /// </summary>
        public static void RegisterMessages()
        {
            #region Instrument
            // Each enum member is cast to byte as a constant expression. A member value outside
            // 0–255 would therefore fail to compile rather than being silently truncated.
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)EntityMetadataType.InstrumentMetadata, typeof(InstrumentMetadata));
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)EntityMetadataType.DerivedInstrumentMetadata, typeof(DerivedInstrumentMetadata));
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)EntityMetadataType.FutureInstrumentMetadata, typeof(FutureInstrumentMetadata));
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)EntityMetadataType.OptionInstrumentMetadata, typeof(OptionInstrumentMetadata));
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)EntityMetadataType.CommoditySessionMetadata, typeof(CommoditySessionMetadata));
            // The CommodityHolidayGroup code is paired with the CommodityHolidayMetadata type. The
            // enum member and the class are named differently, so search by code value rather than
            // by name when tracing this message.
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)EntityMetadataType.CommodityHolidayGroup, typeof(CommodityHolidayMetadata));
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)EntityMetadataType.CommodityMetadata, typeof(CommodityMetadata));
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)EntityMetadataType.OptionCommodityMetadata, typeof(OptionCommodityMetadata));
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)EntityMetadataType.OptionSeriesMetadata, typeof(OptionSeriesMetadata));
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)EntityMetadataType.ExchangeMetadata, typeof(ExchangeMetadata));
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)EntityMetadataType.CurrencyMetadata, typeof(CurrencyMetadata));
            // Last of the entity payload types. The protocol section below reuses the same
            // EntityMetadata category with MessageTypeProtocol codes.
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)EntityMetadataType.MarketIdentifierMetadata, typeof(MarketIdentifierMetadata));
            #endregion Instrument

            #region Protocol
            // From here on, requests and responses are registered as closed generic wrappers,
            // Request<T> and Response<T>, so each payload type gets its own subtype code.
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)MessageTypeProtocol.EntityMetadataContainer, typeof(MetadataContainer));
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)MessageTypeProtocol.MetadataRequest, typeof(Request<MetadataRequest>));
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)MessageTypeProtocol.MetadataResponse, typeof(Response<MetadataResponse>));
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)MessageTypeProtocol.CommoditySessionMetadataRequest, typeof(Request<CommoditySessionMetadataRequest>));
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)MessageTypeProtocol.InstrumentResolutionRequest, typeof(Request<InstrumentResolutionRequest>));
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)MessageTypeProtocol.InstrumentResolutionResponse, typeof(Response<InstrumentResolutionResponse>));
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)MessageTypeProtocol.BatchInstrumentResolutionRequest, typeof(Request<BatchInstrumentResolutionRequest>));
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)MessageTypeProtocol.BatchInstrumentResolutionResponse, typeof(Response<BatchInstrumentResolutionResponse>));
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)MessageTypeProtocol.SubscriptionRequest, typeof(Request<SubscriptionRequest>));
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)MessageTypeProtocol.SubscriptionResponse, typeof(Response<SubscriptionResponse>));
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)MessageTypeProtocol.InstrumentListRequest, typeof(Request<InstrumentListRequest>));
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)MessageTypeProtocol.InstrumentListResponse, typeof(Response<InstrumentListResponse>));
            // The option-list request, the commodity-session request above and the business-type
            // request in the trading region are each registered on their own here, with no
            // Response<T> under a separate code in this method.
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)MessageTypeProtocol.OptionListMetadataRequest, typeof(Request<OptionListMetadataRequest>));
            //Updates 
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadataUpdate, (byte)EntityMetadataUpdateType.InstrumentListUpdate, typeof(InstrumentListItemUpdate));
            // Update messages use the EntityMetadataUpdate category, so their
            // EntityMetadataUpdateType codes form a key space separate from the EntityMetadata
            // codes above.
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadataUpdate, (byte)EntityMetadataUpdateType.EntityMetadataUpdate, typeof(MetadataUpdate<MetadataContainer>));
            // Session updates are registered with the interface ICommoditySessionMetadata as the
            // generic argument, unlike the concrete MetadataContainer used for entity updates.
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadataUpdate, (byte)EntityMetadataUpdateType.SessionUpdate, typeof(MetadataUpdate<ICommoditySessionMetadata>));
            // The option-list update pairs with OptionListMetadataRequest registered above, under
            // a different category.
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadataUpdate, (byte)EntityMetadataUpdateType.OptionListMetadataUpdate, typeof(OptionListMetadataUpdate));
             #endregion
             #region SymbolSearch

            // Symbol-search messages reuse the EntityMetadata category with MessageTypeProtocol
            // codes, as request and response wrappers around the search payloads.
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte) MessageTypeProtocol.SearchConditionsRequest,
                                                                       typeof(
                                                                           Request
                                                                               < SearchConditionsRequest>));
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte) MessageTypeProtocol.SearchConditionsResponse,
                                                                       typeof(
                                                                           Response
                                                                               <SearchConditionsResponse>));
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte) MessageTypeProtocol.SymbolSearchRequest,
                                                                       typeof(
                                                                           Request
                                                                               <SymbolSearchRequest>));
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte) MessageTypeProtocol.SymbolSearchResponse,
                                                                       typeof(
                                                                           Response
                                                                               <SymbolSearchResponse>));
            
            #endregion

            #region Login/Logout

            // Logout is the only registration under the Session category and uses
            // ConnectivityMessageTypeProtocol. Logon request and response below stay under
            // EntityMetadata with MessageTypeProtocol codes.
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.Session,
                                                                     (byte)ConnectivityMessageTypeProtocol.LogoutMessage,
                                                                     typeof(LogoutMessage));
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)MessageTypeProtocol.LogonRequest,
                                                                       typeof(Request<LoginRequest>));
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)MessageTypeProtocol.LogonResponse,
                                                                       typeof(Response<LoginResponse>));

            #endregion

            #region UserInterface

            // The dialect user-interface request and response follow the same Request/Response
            // wrapper pattern under EntityMetadata.
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)MessageTypeProtocol.DialectUserInterfaceRequest,
                                                                       typeof(Request<DialectUserInterfaceRequest>));
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)MessageTypeProtocol.DialectUserInterfaceResponse,
                                                                       typeof(Response<DialectUserInterfaceResponse>));
            #endregion

            #region Trading
            // Only the request side of the instrument business-type exchange is registered in this
            // method.
            Framework.Domain.Data.SerializationFactory.RegisterMessage(MessageType.EntityMetadata, (byte)MessageTypeProtocol.InstrumentBusinessTypeRequest,
                                                                       typeof(Request<InstrumentBusinessTypeRequest>));
            #endregion
        }
    }
}
