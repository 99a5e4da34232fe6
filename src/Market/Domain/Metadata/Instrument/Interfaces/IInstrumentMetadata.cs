using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces
{
  /// <summary>
  /// IInstrumentMetadata
  /// </summary>
  public interface IInstrumentMetadata : ISerializable, IAssignable
  {
    /// <summary>
    /// Commodity object. Contains a set of commodity data. Read Only Property.
    /// </summary>
    ICommodityMetadata Commodity { get; }

    /// <summary>
    /// The read-only Commodity is filled through this setter. CommodityId is a separate member that
    /// this call is not declared to update.
    /// </summary>
    void SetCommodity(ICommodityMetadata commodity);

    /// <summary>
    /// The parameter is a plain int, so this call cannot reset DerivedInstrumentsCount to null.
    /// </summary>
    void UpdateDerivedInstrumentCount(int count);

    /// <summary>
    /// Null and 0 are different states, so check HasValue before using the count.
    /// </summary>
    int? DerivedInstrumentsCount { get; }

    /// <summary>
    /// Custom Full name. Read Only Property.
    /// </summary>
    [XmlAttribute]
    string FullName { get; }

    /// <summary>
    /// DisplayScale object. Contains a set of DisplayScale data. Read Only Property.
    /// </summary>
    DisplayScale DisplayScale { get; }

    /// <summary>
    /// Instrument Family
    /// </summary>
    string InstrumentFamily { get; }

    /// <summary>
    /// freeform name initialized to 'FullName', used by end user, internal use by widgets? Persisted in profile study settings.
    /// </summary>
    string DisplayName { get; set; }

    /// <summary>
    /// CurrencyName. Read Only Property.
    /// </summary>
    string CurrencyName { get; }

    /// <summary>
    /// MinTickSize. Read Only Property.
    /// </summary>
    double MinTickSize { get; }

    /// <summary>
    /// TickValue. Read Only Property.
    /// </summary>
    double TickValue { get; }

    /// <summary>
    /// Description. Read Only Property.
    /// </summary>
    string Description { get; }
    /// <summary>
    /// Extended Description. Read Only Property.
    /// </summary>
    string ExtendedDescription { get; }

    /// <summary>
    /// CSpecType. Read Only Property.
    /// </summary>
    CSpecType CSpecType { get; }

    /// <summary>
    /// CSpecTypeCode. Read Only Property.
    /// </summary>
    string CSpecTypeCode { get; }

    /// <summary>
    /// Instrument High/Low type.  Read Only Property.
    /// </summary>
    HighLowRule HighLowRule { get; }

    /// <summary>
    /// InstrumentType. Read Only Property.
    /// </summary>
    InstrumentType InstrumentType { get; }

    /// <summary>
    /// HasMVO. Read Only Property.
    /// </summary>
    bool HasMVO { get; }

    /// <summary>
    /// HasOTE. Read Only Property.
    /// </summary>
    bool HasOTE { get; }

    /// <summary>
    /// HasUPL. Read Only Property.
    /// </summary>
    bool HasUPL { get; }

    /// <summary>
    /// Instrument Id. Read Only Property.
    /// </summary>
    [XmlAttribute]
    int InstrumentId { get; }

    /// <summary>
    /// IsTradeable. Read/Write Property.
    /// </summary>
    bool IsTradeable { get; }

    /// <summary>
    /// CanTransmit. Read/Write Property.
    /// </summary>
    bool CanTransmit { get; set; }

    /// <summary>
    /// Legacy exchange Id. Read Only Property.
    /// </summary>
    uint LegacyLookupExchangeId { get; }

    /// <summary>
    /// ExchangeInstrumentName. Read/Write Property.
    /// </summary>
    string ExchangeInstrumentName { get; }

    /// <summary>
    /// ExchangeId. Read/Write Property.
    /// </summary>
    uint ExchangeId { get; }

    /// <summary>
    /// ExchangeCountryAbbreviation. Read Only Property.
    /// </summary>
    string ExchangeCountryAbbreviation { get; }

    /// <summary>
    /// ExpirationDate. Read Only Property.
    /// </summary>
    System.DateTime ExpirationDate { get; }

    /// <summary>
    /// ExpirationDateTime. Read Only Property.
    /// </summary>
    System.DateTime ExpirationDateTime { get; set; }

    /// <summary>
    /// IsExpired
    /// </summary>
    /// <param name="currentUtcTime"></param>
    /// <returns></returns>
    bool IsExpired(System.DateTime currentUtcTime);

    /// <summary>
    /// CommodityId. Read Only Property.
    /// </summary>
    int CommodityId { get; }

    /// <summary>
    /// Gets the invariant id.
    /// </summary>
    /// <value>The invariant id.</value>
    int InvariantId { get; }

    /// <summary>
    /// Contract number value.
    /// </summary>
    int ContractNumber { get; }

    /// <summary>
    /// Custom AutoTrader scale for the contract. Read Only Property.
    /// </summary>
    DisplayScale ContractScale { get; }



    /// <summary>
    /// Backward compatible contracts use &lt;exchange&gt;:&lt;symbol&gt;, and new contracts use &lt;QUAREVIASymbolPrefix&gt;&lt;symbol&gt;
    /// This property is more intuitive for a user to understand and can be used in notepad to be passed into Load/Play chart
    /// </summary>
    string GatewayInstrumentName { get; }

    /// <summary>
    /// TickSize that was: calculated and stored from CML
    /// </summary>
    double CalculatedTickSize { get; set; }

    /// <summary>
    /// DailySettlementTickSize that was: calculated and stored from CML
    /// </summary>
    double CalculatedDailySettlementTickSize { get; set; }

    /// <summary>
    /// Alias Contract Name
    /// </summary>
    string BondAliasName { get; }

    /// <summary>
    /// Alias Contract Description
    /// </summary>
    string BondAliasDescription { get; }

    /// <summary>
    /// Coupon Rate
    /// </summary>
    double CouponRate { get; }

    /// <summary>
    /// Maturity Date
    /// </summary>
    System.DateTime MaturityDate { get; set; }

    /// <summary>
    /// Is Benchmark
    /// </summary>
    bool IsBenchmark { get; }

    /// <summary>
    /// Data related to dialects, which modify the behavior of the UI with respect to this Instrument
    /// Could account for UI display naming conventions, O/E parameters, some display labels, etc.
    /// Dialect User Interface Metadata was sent to client on separate call for efficiency
    /// </summary>
    DialectMetadata GetDialectMetadata(byte dialectcode);
    /// <summary>
    /// Adds per-dialect data. The cache below is keyed by the same byte code, so it holds at most
    /// one entry per code and at most 256 codes.
    /// </summary>
    void AddDialectMetadata(byte dialectCode, DialectMetadata dialectMetadata);
    /// <summary>
    /// Settable as a whole, so assigning it replaces every dialect entry at once.
    /// </summary>
    Dictionary<byte, DialectMetadata> DialectMetadataCache { get; set; }    

    /// <summary>
    /// Relative Order. Read/Write Property.
    /// </summary>
    int RelativeOrder { get; set; }

    /// <summary>
    /// SymbolPrefixId. Read/Write Property.
    /// </summary>
    int SymbolPrefixId { get; set; }

    /// <summary>
    /// QUAREVIASymbolPrefix. Read Only Property.
    /// </summary>
    string QUAREVIASymbolPrefix { get; }

    /// <summary>
    /// InstrumentTickerPlantType.  Read Only Property.
    /// </summary>
    InstrumentTickerPlantType InstrumentTickerPlantType { get; }

    /// <summary>
    /// Two raw currency ids, held as ints rather than linked currency objects.
    /// </summary>
    int CurrencyId1 { get; }

    int CurrencyId2 { get; }

    /// <summary>
    /// Also an int, not a currency object or name.
    /// </summary>
    int TradingCurrency { get; }

    /// <summary>
    /// A mutable List of 64-bit group ids; the get-only property does not stop its contents from
    /// changing.
    /// </summary>
    List<ulong> MarketStatusGroups { get; }

    /// <summary>
    /// This flag is not tied to MarketStatusGroups within this interface.
    /// </summary>
    bool IsMarketStatusSupported { get;}

    /// <summary>
    /// The tradable window bounds carry no declared DateTime kind, while IsExpired takes an
    /// explicit UTC time.
    /// </summary>
    DateTime FirstTradableDate { get; }

    DateTime LastTradableDate { get; }

    /// <summary>
    /// A short, the same type as IInstrumentBusinessTypeMetadata.InstrumentBusinessTypeId.
    /// </summary>
    short InstrumentBusinessType { get; }

    /// <summary>
    /// Same name as IInstrumentBusinessTypeMetadata.CFICode, but a separate value.
    /// </summary>
    string CFICode { get; }

    /// <summary>
    /// Kept apart from ISIN below; neither is declared to be derived from the other.
    /// </summary>
    string InstrumentISIN { get; }

    string ISIN { get; }

    /// <summary>
    /// Returns nothing, so its result shows only through the ISIN properties.
    /// </summary>
    void CalculateISIN();

    /// <summary>
    /// Key form of DoubleQuotesFromInstrument.
    /// </summary>
    int DoubleQuotesFromInstrumentKey { get; }

    IInstrumentMetadata DoubleQuotesFromInstrument { get; }

    /// <summary>
    /// Supplies the source instrument object; its cache state is reported by
    /// SourceInstrumentInCache.
    /// </summary>
    void SetSourceInstrument(IInstrumentMetadata instrumentMetadata);

    /// <summary>
    /// DataTruncated equals both other flags combined, so test for it by equality before using
    /// HasFlag.
    /// </summary>
    SourceInstrumentInCache SourceInstrumentInCache { get; }

    int ListId { get; }
  }
}
