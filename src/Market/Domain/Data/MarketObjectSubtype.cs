/*
 * Lists the one-byte codes that tag each kind of market message or metadata object. Most requests
 * are paired with a response whose code is one higher, such as 1 and 2, or 51 and 52.
 */
namespace QUAREVIA.Market.Domain.Data
{
  public enum MarketObjectSubtype : byte
  {
    InstrumentResolutionRequest = 1,
    InstrumentResolutionResponse = 2,

    SubscriptionRequest = 3,
    SubscriptionResponse = 4,

    InstrumentListRequest = 5,
    InstrumentListResponse = 6,

    OptionListMetadataRequest = 7,

    /// <summary>
    /// Codes 15 to 27 tag metadata object kinds rather than request and response pairs.
    /// </summary>
    InstrumentMetadata = 15,
    DerivedInstrumentMetadata = 16,
    FutureInstrumentMetadata = 17,
    OptionInstrumentMetadata = 18,
    CommoditySessionMetadata = 19,
    CommodityMetadata = 20,
    OptionCommodityMetadata = 21,
    OptionSeriesMetadata = 22,
    ExchangeMetadata = 23,
    CurrencyMetadata = 24,
    MarketIdentifierMetadata = 25,
    MetadataContainer = 26,
    CommodityHolidayMetadata = 27,

    TimeSeriesRequest = 30,
    TimeSeriesResponse = 31,

    InvalidateInstrumentData = 33,
    /// <summary>
    /// The numbering skips values such as 32 and 34, so these codes are not one contiguous range.
    /// </summary>
    CountedTimeSeriesRequest = 35,

    BatchInstrumentResolutionRequest = 51,
    BatchInstrumentResolutionResponse = 52,
    SearchConditionsRequest = 53,
    SearchConditionsResponse = 54,
    SymbolSearchRequest = 55,
    SymbolSearchResponse = 56,
    LoginRequest = 57,
    LoginResponse = 58,
    MetadataRequest = 59,
    MetadataResponse = 60,
    CommoditySessionMetadataRequest = 61,
    DialectUserInterfaceRequest = 62,
    DialectUserInterfaceResponse = 63,

    InstrumentBusinessTypeRequest = 64,

    /// <summary>
    /// QuoteSet is 100, well apart from every other code, all of which lie at or below 64.
    /// </summary>
    QuoteSet = 100
  }
}
