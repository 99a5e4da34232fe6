namespace QUAREVIA.Market.Domain.Metadata.Protocol.Enums
{
  public enum InstrumentResolutionErrorLevel : byte
  {
    /// <summary>
    /// None takes 0 implicitly as the first member.
    /// </summary>
    None,

    /// <summary>
    /// Invalid symbol.
    /// </summary>
    InvalidSymbol = 0x01,

    /// <summary>
    /// No sessions configured.
    /// </summary>
    NoSessionsConfigured = 0x02,

    /// <summary>
    /// 
    /// </summary>
    UnexpectedExceptionOccurred = 0x03,

    UnderlyingIsNotTrading = 0x04,

    NeedsUnderlyingPrice = 0x05,

    /// <summary>
    /// Skips 0x06. Codes 0x07 and 0x08 equal the same-named members of the other result enums.
    /// </summary>
    NotAllDependenciesSatisfied = 0x07,

    DataTruncated = 0x08,
  }
}
