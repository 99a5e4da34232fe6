/*
 * Names the two sides of an order, where Buy is 0 and Sell is 1.
 */
namespace QUAREVIA.Market.Domain.Data
{
  public enum OrderSide
  {
    Buy,
    Sell
  }
}
