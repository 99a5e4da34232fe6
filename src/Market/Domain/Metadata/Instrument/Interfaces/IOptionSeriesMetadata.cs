using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Instrument.EventArgs;

namespace QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces
{

  ///<summary>
  /// IOptionSeries.
  ///</summary>
  public interface IOptionSeriesMetadata : ISerializable, IAssignable
  {
    /// <summary>
    /// 
    /// </summary>
    event EventHandler<InstrumentListChangingEventArgs> InstrumentListChanging;

    /// <summary>
    /// OptionSeriesId. Read/Write Property
    /// </summary> 
    [XmlAttribute]
    int OptionSeriesId { get; }

    /// <summary>
    /// ExpirationDate. Read/Write Property.
    /// </summary>
    DateTime ExpirationDate { get; }

    /// <summary>
    /// Typed as IOptionInstrumentMetadata, while TradeableCalls and TradeablePuts hold
    /// IInstrumentMetadata, so their items need a cast to reach option members.
    /// </summary>
    IList<IOptionInstrumentMetadata> Instruments { get; }

    /// <summary>
    /// Separate from ExpirationDate above; both are plain DateTime.
    /// </summary>
    DateTime ExpirationDateTime { get; }

    IList<IInstrumentMetadata> TradeableCalls { get; }

    IList<IInstrumentMetadata> TradeablePuts { get; }

    /// <summary>
    /// Keeps the option type, unlike the two tradeable lists.
    /// </summary>
    IList<IOptionInstrumentMetadata> NonTradeableOptions { get; }

    /// <summary>
    /// Applies newInstrument to cachedInstrument, with the underlying passed separately; the bool
    /// reports the outcome.
    /// </summary>
    bool ApplyInstrument(IOptionInstrumentMetadata cachedInstrument, IOptionInstrumentMetadata newInstrument, IInstrumentMetadata underlyingInstrument);

    /// <summary>
    /// InstrumentsCount. Read Only Property. Is null if instruments have not been retrieved from Gateway
    /// </summary>
    int? InstrumentsCount { get; }

    /// <summary>
    /// A series-wide scale; each option also has its own StrikePriceScale.
    /// </summary>
    DisplayScale StrikePriceScale { get; }

    /// <summary>
    /// 
    /// </summary>
    [XmlAttribute]
    string Symbol { get; }

    /// <summary>
    /// Commodity. Read/Write Property. 
    /// </summary>
    IOptionCommodityMetadata Commodity { get; }

    /// <summary>
    /// Narrower than IInstrumentMetadata.SetCommodity, since only an option commodity is accepted.
    /// </summary>
    void SetCommodity(IOptionCommodityMetadata commodity);

    /// <summary>
    /// CommodityId. Read/Write Property.
    /// </summary>
    int CommodityId { get; }

    /// <summary>
    /// 
    /// </summary>
    int LeadingDigitsRemovedFromStrikeSymbol { get; }

    /// <summary>
    /// 
    /// </summary>
    int TrailingDigitsRemovedFromStrikeSymbol { get; }

    /// <summary>
    /// 
    /// </summary>
    int DerivedFromInstrumentKey { get; }

    /// <summary>
    /// RelativeOrder. Read/Write Property.
    /// </summary>
    int RelativeOrder { get; }

    /// <summary>
    /// SymbolPrefixKey. Read/Write Property.
    /// </summary>
    int SymbolPrefixKey { get; }

    /// <summary>
    /// 
    /// </summary>
    string QUAREVIASymbolPrefix { get; }

    /// <summary>
    /// 
    /// </summary>
    string ExchangePutsName { get; }

    /// <summary>
    /// 
    /// </summary>
    string ExchangeCallsName { get; }

    /// <summary>
    /// 
    /// </summary>
    string Description { get; }

    /// <summary>
    /// 
    /// </summary>
    bool IsTradable { get; }

    /// <summary>
    /// The series ISIN, separate from each option's ISIN.
    /// </summary>
    string ISIN { get; }

    /// <summary>
    /// Takes both the new and the old underlying, so the change between them is visible to the
    /// series.
    /// </summary>
    void UpdateUnderlying(IInstrumentMetadata newUnderlyingInstrument, IInstrumentMetadata oldUnderlyingInstrument);
  }
}
