namespace QUAREVIA.Market.Domain.Data.Quote
{
  public enum SalesSubProperty: byte
  {
    Regular = 0,
    /// <summary>
    /// Undefined shares 0 with Regular, so Trade never serializes either of them.
    /// </summary>
    Undefined = Regular,
    Spread = 1,
    ExchangeForPhysical = 2,
    StrategyLeg = 4,
    // a sale that is not defined for the parsers (SalesSubPropertySearcher); no other code gives its value
    Drop = 3,
  }
}
