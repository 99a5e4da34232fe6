namespace QUAREVIA.Market.Domain.Metadata.Protocol.Enums
{
  /// <summary>
  /// Summary description for SymbolType.
  /// </summary>
  public enum SymbolType
  {
    /// <summary>
    /// Symbol is available in latest version of Data Distribution 0 form
    /// </summary>
    DataDistribution,

    /// <summary>
    /// Legacy 1 form, for backward compatibility
    /// </summary>
    Legacy
  }
}
