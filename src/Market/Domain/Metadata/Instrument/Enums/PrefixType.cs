/*
 * Byte codes for symbol prefix kinds, with 0x00 meaning Undefined.
 */
namespace QUAREVIA.Market.Domain.Metadata.Instrument.Enums
{
  public enum PrefixType : byte
  {
    Undefined = 0x00,
    Future = 0x01,
    Option = 0x02,
    Equity = 0x03,
    Bond = 0x04,
    Spread = 0x05,
    Strategy = 0x06
  }
}
