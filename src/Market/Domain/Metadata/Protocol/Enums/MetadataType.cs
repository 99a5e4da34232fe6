namespace QUAREVIA.Market.Domain.Metadata.Protocol.Enums
{
  /// <summary>
  /// Types of metadata.
  /// </summary>
  public enum MetadataType : byte
  {
    /// <summary>
    /// Instrument metadata.
    /// </summary>
    InstrumentMetadata,

    /// <summary>
    /// Commodity metadata.
    /// </summary>
    CommodityMetadata,

    /// <summary>
    /// Exchange metadata.
    /// </summary>
    ExchangeMetadata,

    /// <summary>
    /// Currency metadata.
    /// </summary>
    CurrencyMetadata,

    /// <summary>
    /// Option series.
    /// </summary>
    OptionSeries,

    /// <summary>
    /// Commodity session metadata.
    /// </summary>
    CommoditySessionMetadata,

    /// <summary>
    /// Market identifier metadata.
    /// </summary>
    MICMetadata,

    /// <summary>
    /// 
    /// </summary>
    Unknown = 0xFF 
  }
}
