/*
 * Period unit codes numbered 0 to 9 in declaration order, which is not sorted by length.
 */
namespace QUAREVIA.Market.Domain.Metadata.Instrument.Enums
{
  /// <summary>
  /// Summary.
  /// </summary>
  public enum PeriodType
  {
    Year, 
    Month, 
    Week, 
    Day, 
    Date, 
    Quarter, 
    SemiAnnual, 
    Second, 
    Minute, 
    Hour
  }
}
