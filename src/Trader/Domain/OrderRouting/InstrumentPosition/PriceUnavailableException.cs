/*
 * Declares an exception derived from QUAREVIAException whose two constructors only forward a
 * message, and optionally an inner exception, to the base class.
 */
using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;
using System;

namespace QUAREVIA.Trader.Domain.OrderRouting.InstrumentPosition
{
  public class PriceUnavailableException : QUAREVIAException
  {
    public PriceUnavailableException(string message)
      : base(message)
    {
    }

    public PriceUnavailableException(string message, Exception innerException)
      : base(message, innerException)
    {
    }
  }
}
