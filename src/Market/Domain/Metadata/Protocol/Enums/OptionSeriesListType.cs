namespace QUAREVIA.Market.Domain.Metadata.Protocol.Enums
{
  /// <summary>
  /// 
  /// </summary>
  public enum OptionSeriesListType
  {
    /// <summary>
    /// 
    /// </summary>
    OptionSeriesByUnderlyingInstrumentId = 0x00,

    /// <summary>
    /// 
    /// </summary>
    OptionsByOptionSeriesId,
  }
}
