namespace QUAREVIA.Trader.Domain.Instruments.Data
{
  using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;

  /// <summary>
  /// Class for <see cref="InstrumentType.ForeignExchange"/> and <see cref="InstrumentType.Forward"/> instrument types
  /// </summary>
  internal sealed class TradableInstrument : Instrument
  {
    /// <summary>
    /// Initializes the instance of the <see cref="TradableInstrument"/>
    /// </summary>
    /// <param name="metadata"><see cref="InstrumentMetadata"/> corresponding to an instrument to subscribe to.</param>
    public TradableInstrument(InstrumentMetadata metadata)
      : base(metadata)
    {
    }
  }
}
