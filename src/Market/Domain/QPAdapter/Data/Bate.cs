/*
 * Codes use only the byte's top two bits; Undefined is 0xFF.
 */
namespace QUAREVIA.Market.Domain.QPAdapter.Data
{
  public enum Bate: byte
  {
    Trade = 0x00,
    Bid = 0x40,
    Ask = 0x80,
    Settlement = 0xc0,
    Undefined = 0xFF
  }
}
