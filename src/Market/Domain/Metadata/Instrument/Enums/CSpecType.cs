/*
 * Classifies commodities by specification type. The Description attributes give display text for
 * None and FixedIncome, and the numbering skips 3 and 6.
 */
using System.ComponentModel;

namespace QUAREVIA.Market.Domain.Metadata.Instrument.Enums
{
  /// <summary>
  /// Summary description for InstrumentCSpecType.
  /// </summary>
  public enum CSpecType
  {
    [Description("")]
    None = 0,
    Cash = 1,
    Currencies = 2,
    Futures = 4,
    Indices = 5,
    Options = 7,
    Reports = 8,
    Stocks = 9,
    [Description("Fixed Income")]
    FixedIncome = 10

  };
}
