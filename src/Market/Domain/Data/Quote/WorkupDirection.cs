/*
 * Byte-sized workup direction, where Hit is 0 and Take is 1.
 */
namespace QUAREVIA.Market.Domain.Data.Quote
{
  public enum WorkupDirection : byte
  {
    Hit = 0,
    Take = 1
  }
}
