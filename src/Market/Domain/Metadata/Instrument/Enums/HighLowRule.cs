namespace QUAREVIA.Market.Domain.Metadata.Instrument.Enums
{
  /// <summary>
  /// This indicates the High/Low rule for this commodity
  /// </summary>
  public enum HighLowRule
  {
    /// <summary>
    /// Unknown
    /// </summary>
    Unknown = 0,
    //83=S 
    BidHighAskLowButNotFirst = 1,
    //67=C
    BidHighAskLowCanBeFirst = 2,
    //84=T
    TradesOnly = 3,
    //76=L
    TradeOrBBASetsHighLowLast = 4,
    //66=B
    BidOnly = 5,
    //65=A
    AskOnly = 6,
    //89=Y
    BTS = 7,
    //90=Z
    ATS = 8

  };
}
