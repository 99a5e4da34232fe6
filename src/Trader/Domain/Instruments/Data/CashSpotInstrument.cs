namespace QUAREVIA.Trader.Domain.Instruments.Data
{
  using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;

  /// <summary>
  /// Class for <see cref="InstrumentType.Cash"/> (spot) instruments.
  /// </summary>
  internal sealed class CashSpotInstrument : Instrument
  {
    /// <summary>
    /// Adds nothing to Instrument; the type itself marks a cash instrument.
    /// </summary>
    public CashSpotInstrument(InstrumentMetadata metadata)
      : base(metadata)
    {
    }
  }
}
