namespace QUAREVIA.Market.Domain.Metadata.Instrument.Enums
{
  /// <summary>
  /// Values of ICommodityMetadata.OptionStyle.
  /// </summary>
  public static class OptionStyle
  {
    /// <summary>
    /// Future-style option: the premium is not paid up front, the option is marked to market like a future.
    /// </summary>
    public const short FutureStyle = 1;
  }
}
