using System;
using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.Currency
{
    public interface ICurrencyRates : IEnumerable<CurrencyData>
    {
        /// <summary>
        /// The result is nullable, so callers must handle a missing rate.
        /// </summary>
        decimal? GetCurrencyRate(int fcmId, String currency, String baseCurrency);

        /// <summary>
        /// Getting a value indicating whether all requests completed in the CurrencyRates.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if completed; otherwise, <c>false</c>.
        /// </value>
        bool DataCompleted { get; }

        /// <summary>
        /// Raised with no arguments. Listeners re-read the rates they need.
        /// </summary>
        event Action Changed;
    }
}
