/*
 * Byte codes for instrument list kinds, each a single distinct bit above Unknown (0).
 */
namespace QUAREVIA.Market.Domain.Metadata.Instrument.Enums
{
  public enum InstrumentListType: byte
  {
    Unknown = 0,
    Cash = 0x01,
    FixedIncome = 0x02,
    Future = 0x04,
    Option = 0x08,
    Strategy = 0x10,
    Opr = 0x20,
    OptionSeries = 0x40
  }
}
