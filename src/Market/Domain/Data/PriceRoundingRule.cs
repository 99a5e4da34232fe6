/*
 * Chooses whether a price rounds toward the lesser, greater or nearest value.
 */
namespace QUAREVIA.Market.Domain.Data
{
  public enum PriceRoundingRule
  {
    ToLesser,
    ToGreater,
    ToNearest
  }
}
