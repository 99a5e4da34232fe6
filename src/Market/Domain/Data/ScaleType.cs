/*
 * Names how a price scale is expressed: decimal, binary or fractional.
 */
using System;

namespace QUAREVIA.Market.Domain.Data
{
  public enum ScaleType
  {
    Decimal,
    Binary,
    Fractional
  }
}
