namespace QUAREVIA.Market.Domain.Metadata.Instrument.Enums
{
  /// <summary>
  /// Summary description for RestrictionReason.
  /// </summary>
  public enum RestrictionReason
  {
    /// <summary>
    /// Reserved is 0 and is what any unset value reads as.
    /// </summary>
    Reserved = 0, 
    Cycling = 1, 
    ForcedFlush = 2
  }
}
