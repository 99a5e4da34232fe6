/*
 * Selects how a symbol is resolved: one instrument, the lowest option, or prefix instruments.
 */
namespace QUAREVIA.Market.Domain.Metadata.Instrument.Enums
{
  public enum InstrumentResolutionMode
  {
    ResolveInstrument = 0,
    ResolveLowestOption = 1,
    ResolvePrefixInstruments = 2
  }
}
