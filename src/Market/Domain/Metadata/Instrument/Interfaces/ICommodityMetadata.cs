using System.Collections.Generic;
using System.Xml.Serialization;

using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Instrument.EventArgs;
using System;

namespace QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces
{
  ///<summary>
  ///</summary>
  public interface ICommodityMetadata : ISerializable, IAssignable
  {
    /// <summary>
    /// CommodityId
    /// </summary>
    [XmlAttribute]
    int CommodityId { get; }

    /// <summary>
    /// CommodityType
    /// </summary>
    TickerPlantCommodityType CommodityType { get;  }


    /// <summary>
    /// Currency object. Contains a set of currency data. Read Only Property.
    /// </summary>
    ICurrencyMetadata Currency { get; }

    /// <summary>
    /// The read-only Currency is filled through this setter. This interface does not tie it to
    /// CurrencyId, which remains a separate member.
    /// </summary>
    void SetCurrency(ICurrencyMetadata currency);

    /// <summary>
    /// Currency Id. Read/Write Property.
    /// </summary>
    int CurrencyId { get; }

    /// <summary>
    /// DisplayScale object. Contains a set of DisplayScale data. Read/Write Property.
    /// </summary>
    DisplayScale DisplayScale { get; }

    /// <summary>
    /// Exchange object. Contains a set of exchange data. Read/Write Property.
    /// </summary>
    IExchangeMetadata Exchange { get;}

    /// <summary>
    /// Supplies the object behind Exchange. ExchangeId is a separate member, and nothing in this
    /// interface keeps the two matched, so check both when changing either.
    /// </summary>
    void SetExchange(IExchangeMetadata exchange);

    /// <summary>
    /// Exchange Id. Read/Write Property.
    /// </summary>
    int ExchangeId { get; }

    /// <summary>
    /// ExchangeCommodityName. Read/Write Property.
    /// </summary>
    [XmlAttribute]
    string ExchangeCommodityName { get; }

    /// <summary>
    /// Description. Read/Write Property.
    /// </summary>
    string Description { get; }

    /// <summary>
    /// Extended Description. Read Only Property.
    /// </summary>
    string ExtendedDescription { get; }

    /// <summary>
    /// CSpecType. Read/Write Property.
    /// </summary>
    CSpecType CSpecType { get; }

    /// <summary>
    /// CSpecTypeCode. Read/Write Property.
    /// </summary>
    string CSpecTypeCode { get; }

    /// <summary>
    /// ISO Country Code
    /// </summary>
    string CountryCode { get; }

    /// <summary>
    /// ForeignCurrency object. Contains a set of currency data that represents a foreign currency. Read/Write Property.
    /// </summary>
    ICurrencyMetadata ForeignCurrency { get; }

    /// <summary>
    /// Counterpart of SetCurrency for ForeignCurrency, held apart from ForeignCurrencyId in the
    /// same way.
    /// </summary>
    void SetForeignCurrency(ICurrencyMetadata foreignCurrency);

    /// <summary>
    /// ForeignCurrency Id. Read/Write Property.
    /// </summary>
    int ForeignCurrencyId { get; }

    /// <summary>
    /// Instruments. Read/Write Property. 
    /// </summary>
    IList<IInstrumentMetadata> Instruments { get; }

    /// <summary>
    /// Returns a Instrument within the Instrument list that has the specified Instrument Id 
    /// </summary>
    /// <param name="instrumentId"></param>
    /// <returns>Null if Instrument not in Instrument list</returns>
    IInstrumentMetadata GetInstrument(int instrumentId);

    /// <summary>
    /// InstrumentsCount. Read Only Property. Is null if instruments have not been retrieved from Gateway
    /// </summary>
    int? InstrumentsCount { get;}

    /// <summary>
    /// Adds an Instrument to the Instrument list. Returns True if the Instrument was inserted into Instrument list
    /// </summary>
    /// <param name="instrument"></param>
    /// <returns></returns>
    bool AddInstrument(IInstrumentMetadata instrument);

    /// <summary>
    /// Removes an Instrument from the Instruments list. Returns True if the Instrument was removed from Instrument list
    /// </summary>
    /// <param name="instrument"></param>
    /// <returns></returns>
    bool RemoveInstrument(IInstrumentMetadata instrument);

    /// <summary>
    /// Returns the count of a Instrument within the Instrument list that has the specified Instrument Type. This method differs from count which gets the total count of all objects in the Instrument list
    /// </summary>
    /// <param name="instrumentType"></param>
    /// <returns></returns>
    int? InstrumentsCountOfType(InstrumentType instrumentType);

    /// <summary>
    /// IsTradeable. Read/Write Property.
    /// </summary>
    bool IsTradeable { get; }

    /// <summary>
    /// Legacy exchange Id. Read Only Property.
    /// </summary>
    uint LegacyLookupExchangeId { get; }

    /// <summary>
    /// Min tick size. Read Only Property.
    /// </summary>
    double MinTickSize { get; }

    /// <summary>
    /// A tick size kept separate from MinTickSize. Both are doubles, so exact equality on computed
    /// prices can fail from rounding; for example, 0.1 + 0.2 != 0.3.
    /// </summary>
    double DailySettlementTickSize { get; }

    /// <summary>
    /// Name
    /// </summary>
    string Name { get; }

    /// <summary>
    /// PriceCanBeNegative
    /// </summary>
    bool PriceCanBeNegative { get; }

    /// <summary>
    /// ConctractVolumeForToday
    /// </summary>
    bool ContractVolumeForToday { get; }

    /// <summary>
    /// TickSizeByDTE. Read/Write Property. 
    /// </summary>
    IList<TickSizeByDTE> TickSizeByDTE { get; }

    /// <summary>
    /// TickSizeByPrice. Read/Write Property. 
    /// </summary>
    IList<TickSizeByPrice> TickSizeByPrice { get; }

    /// <summary>
    /// TickValue.
    /// </summary>
    double TickValue { get; }

    /// <summary>
    /// IsDomAllowed. Read/Write Property.
    /// </summary>
    bool IsDomAllowed { get; }

    /// <summary>
    /// IsSendImpliedDom. Read/Write Property.
    /// </summary>
    bool IsSendImpliedDom { get; }

    /// <summary>
    /// InitialMargin.
    /// </summary>
    int InitialMargin { get; }

    /// <summary>
    /// MaintenanceMargin.
    /// </summary>
    int MaintenanceMargin { get; }

    /// <summary>
    /// LimitMove. Read/Write Property.
    /// </summary>
    string LimitMove { get; }

    /// <summary>
    /// QuotedIn. Read/Write Property.
    /// </summary>
    string QuotedIn { get; }

    /// <summary>
    /// ContractSize. Read/Write Property.
    /// </summary>
    string ContractSize { get; }

    /// <summary>
    /// Note. Read/Write Property.
    /// </summary>
    string Note { get; }

    /// <summary>
    /// OptionStyle. Read/Write Property.
    /// </summary>
    short OptionStyle { get; }

    /// <summary>
    /// Symbol prefixes
    /// </summary>
    IList<PrefixMetadata> PrefixMetadata { get; }

    /// <summary>
    /// Market Identifier
    /// </summary>
    short MarketIdentifierId { get; }

    /// <summary>
    /// Commodity number
    /// </summary>
    int CommodityNumber { get; }

    /// <summary>
    /// High/Low rule for this commodity. Read/Write Property.
    /// </summary>
    HighLowRule HighLowRule { get; }

    /// <summary>
    /// Session Spans Weekend. Read/Write Property.
    /// </summary> 
    bool SessionSpansWeekend { get; }

    /// <summary>
    /// Commodity-level ISIN string. Instruments have their own ISIN and InstrumentISIN, which are
    /// separate members.
    /// </summary>
    string ISIN { get; }

    /// <summary>
    /// This and the next two display settings are raw bytes, with no enum here naming their values.
    /// </summary>
    byte DefaultFractional32ndPriceDisplayCd { get; }

    byte NormalizedIntDisplayTypeCd { get; }

    /// <summary>
    /// A byte, so the precision ranges from 0 to 255.
    /// </summary>
    byte DecimalDisplayPrecision { get; }

    /// <summary>
    /// 0 or 1
    /// 0 = false return only 20 bids and 20 asks to client
    /// 1 = true then we return 1025 bids and 1025 asks to client
    ///
    /// </summary>
    short CompressDOMLadderRatio { get; }

    /// <summary>
    /// When true, prices off the MinTickSize grid are expected, for example 100.10 when MinTickSize
    /// is 0.25.
    /// </summary>
    bool ExpectOffTickPrices { get; }

    /// <summary>
    /// Raised when an instrument is added.
    /// </summary>
    event EventHandler<InstrumentMetadataChangedEventArgs> InstrumentAdded;

    /// <summary>
    /// Raised when an instrument is removed.
    /// </summary>
    event EventHandler<InstrumentMetadataChangedEventArgs> InstrumentRemoved;

    /// <summary>
    /// Raised when date rules change.
    /// </summary>
    event EventHandler<System.EventArgs> DateRulesChanged;
  }
}
