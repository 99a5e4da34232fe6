namespace QUAREVIA.Trader.Domain.Instruments.Data
{
  using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;

  /// <summary>
  /// Base class of the instruments derived from an underlying one (futures and options).
  /// </summary>
  internal abstract class DerivedInstrument : Instrument
  {
    protected DerivedInstrument(InstrumentMetadata metadata)
      : base(metadata)
    {
    }

    /// <summary>
    /// Instrument id of the underlying instrument (from the <see cref="DerivedInstrumentMetadata"/>).
    /// </summary>
    public int UnderlyingInstrumentId
    {
      // Throws InvalidCastException when the metadata is not a DerivedInstrumentMetadata, so only
      // derived metadata may be passed to the constructor.
      get { return ((DerivedInstrumentMetadata)GetMetadata()).UnderlyingInstrumentId; }
    }
  }
}
