/*
 * Names the kinds of quote correction, two deletes and three inserts.
 */
namespace QUAREVIA.Market.Domain.Data.Quote
{
  public enum CorrectionOperationType
  {
    ExchangeDelete,
    FilterDelete,
    InsertAtBegining,
    InsertAtEnd,
    InsertUpdateAtEnd
  }
}
