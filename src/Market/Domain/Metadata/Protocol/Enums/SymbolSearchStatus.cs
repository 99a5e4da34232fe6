namespace QUAREVIA.Market.Domain.Metadata.Protocol.Enums
{
  /// <summary>
  ///
  /// </summary>
  public enum SymbolSearchStatus : byte
  {
    /// <summary>
    ///
    /// </summary>
    NoError = 0x00,

    /// <summary>
    ///
    /// </summary>
    SymbolsOverflow = 0x01,

    /// <summary>
    ///
    /// </summary>
    InternalServerError = 0x02,

    /// <summary>
    ///
    /// </summary>
    UserError = 0x03,

    /// <summary>
    ///
    /// </summary>
    DatabaseTimeout = 0x04,
  };
}
