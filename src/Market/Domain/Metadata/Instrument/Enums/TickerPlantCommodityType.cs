namespace QUAREVIA.Market.Domain.Metadata.Instrument.Enums
{
  /// <summary>
  /// Summary description for CommodityTickerPlantType.
  /// </summary>
  public enum TickerPlantCommodityType
  {
    /// <summary>
    /// Cash
    /// </summary>
    Cash = 0,
    /// <summary>
    /// Future
    /// </summary>
    Future = 1,
    /// <summary>
    /// FutureCash
    /// </summary>
    FutureCash = 2,
    /// <summary>
    /// Spread
    /// </summary>
    Spread = 3,
    /// <summary>
    /// FutureSpread
    /// </summary>
    FutureSpread = 4,
    /// <summary>
    /// FutureSpreadCash
    /// </summary>
    FutureSpreadCash = 5,
    /// <summary>
    /// Options
    /// </summary>
    Options = 6,
    /// <summary>
    /// Equities
    /// </summary>
    Equities = 7,
    /// <summary>
    /// Bonds
    /// </summary>
    Bonds = 8,
    /// <summary>
    /// Strategies
    /// </summary>
    Strategies = 99
  };
}
