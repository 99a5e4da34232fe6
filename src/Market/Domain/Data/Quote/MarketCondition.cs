/*
 * Byte-sized market condition code, with 0 reserved for Undefined.
 */
namespace QUAREVIA.Market.Domain.Data.Quote
{
  public enum MarketCondition: byte
  {
    Undefined = 0,
    Regular = 1,
    Fast = 2,
    Panic = 3
  }
}
