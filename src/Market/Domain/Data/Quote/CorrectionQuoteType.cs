/*
 * Names which quote a correction applies to; BestBidAsk is an alias of Bba, both 0.
 */
namespace QUAREVIA.Market.Domain.Data.Quote
{
  public enum CorrectionQuoteType
  {
    Bba,
    BestBidAsk = Bba,
    Trade
  }
}
