namespace QUAREVIA.Market.Domain.Data.Quote
{
  public enum SalesProperty: byte
  {
    /// <summary>
    /// Explicit is 0, so an unset value reads as an explicit trade.
    /// </summary>
    Explicit = 0,
    /// <summary>
    /// Trade is Implied by Leg Trades
    /// </summary>
    Implied = 1,
    /// <summary>
    /// Trade is Estimated by Leg TBBA
    /// </summary>
    Estimated = 2,
    /// <summary>
    /// Trade is combined by different underlyings
    /// </summary>
    Combined = 3
  }
}
