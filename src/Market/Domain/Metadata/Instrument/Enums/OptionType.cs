namespace QUAREVIA.Market.Domain.Metadata.Instrument.Enums
{
  /// <summary>
  /// Summary for option type.
  /// </summary>
  public enum OptionType
  {
    /// <summary>
    /// Call is 0 and Put is 1, unlike InstrumentType's 12 and 11.
    /// </summary>
    Call, 
    Put
  }
}
