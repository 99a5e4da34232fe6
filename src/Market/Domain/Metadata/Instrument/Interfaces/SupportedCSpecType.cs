/*
 * Flags for the commodity specification kinds an exchange supports. Each member is one bit, so
 * several combine with bitwise OR.
 */
using System;

namespace QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces
{

  /// <summary>
  /// Summary.
  /// </summary>
  [Flags]
  public enum SupportedCSpecType
  {
    HasCashes = 0x01,
    HasCurrencies = 0x02,
    HasFutures = 0x04,
    HasIndices = 0x08,
    HasReports = 0x10,
    HasStocks = 0x20,
    HasFixedIncomes = 0x40
  }
}
