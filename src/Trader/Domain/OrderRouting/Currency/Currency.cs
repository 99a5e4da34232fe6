/*
 * Extension methods over an ICurrencyRates collection: one checks whether any rate has a given
 * currency code, the other lists the codes.
 */
using QUAREVIA.Trader.DataAccess.Gateway;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUAREVIA.Trader.Domain.OrderRouting.Currency
{
  public static class CurrencyRatesExtensions
  {
    public static bool Contains(this ICurrencyRates currencyRates, string currencyName) => ((IEnumerable<CurrencyData>) currencyRates).Any<CurrencyData>((Func<CurrencyData, bool>) (rate => rate.Currency == currencyName));

    /// <summary>
    /// Appends "USD" after the rate codes, then Distinct drops repeats, so "USD" is always listed
    /// once even when no rate carries it.
    /// </summary>
    public static IEnumerable<string> Names(this ICurrencyRates currencyRates) => ((IEnumerable<CurrencyData>) currencyRates).Select<CurrencyData, string>((Func<CurrencyData, string>) (rate => rate.Currency)).Concat<string>(CurrencyRatesExtensions._defaultCurrency).Distinct<string>();

    private static readonly IEnumerable<string> _defaultCurrency = (IEnumerable<string>) new List<string>()
    {
      "USD"
    };
  }
}
