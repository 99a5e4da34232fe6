using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.Domain.OrderRouting.Currency
{
    /// <summary>
    /// Currency rates of the known FCMs, asked from the gateway; each FCM gives the rates of its currencies to its master currency.
    /// </summary>
    internal sealed class CurrencyRatesImpl : ICurrencyRates
    {
        private readonly HashSet<int> _knownFcm;
        private List<CurrencyData> _rates = new List<CurrencyData>();
        private List<CurrencyData> _receivedRates;
        private Guid _queryId;

        public CurrencyRatesImpl(HashSet<int> knownFcm)
        {
            _knownFcm = knownFcm;
        }

        public event Action Changed;

        public bool DataCompleted { get; private set; }

        /// <summary>
        /// Asks the rates of the known FCMs; the answer replaces the rates and raises <see cref="Changed"/>.
        /// </summary>
        public void RequestData()
        {
            // With no known FCM nothing is asked; DataCompleted keeps its value and Changed is not
            // raised.
            if (_knownFcm.Count == 0)
            {
                return;
            }
            DataCompleted = false;
            var query = new CurrencyQuery(_knownFcm);
            // Chunks of earlier queries carry another MessageId and are dropped in
            // processResponse.
            _queryId = query.MessageId;
            // Chunks collect here until the last one arrives; the current rates stay in use until
            // then.
            _receivedRates = new List<CurrencyData>();
            ComponentHome<IGatewaySession>.GetComponent().Query(query, processResponse);
        }

        /// <summary>
        /// Forgets the request in progress: its answer will be ignored.
        /// </summary>
        public void StopRequest()
        {
            _queryId = Guid.Empty;
            // A null buffer makes processResponse drop any further chunk.
            _receivedRates = null;
        }

        /// <returns>The factor that converts an amount in <paramref name="currency"/> into <paramref name="baseCurrency"/>, or null when a rate is unknown.</returns>
        public decimal? GetCurrencyRate(int fcmId, string currency, string baseCurrency)
        {
            // The same currency gives 1 without looking at rates, even for an FCM that has none.
            if (string.Equals(currency, baseCurrency, StringComparison.OrdinalIgnoreCase))
            {
                return 1m;
            }
            var currencyToMaster = getRateToMaster(fcmId, currency);
            var baseToMaster = getRateToMaster(fcmId, baseCurrency);
            // A zero base rate would divide by zero, and rates to different master currencies
            // cannot be combined.
            if (currencyToMaster == null || baseToMaster == null || baseToMaster.Value.Value == 0m ||
                currencyToMaster.Value.Key != baseToMaster.Value.Key)
            {
                return null;
            }
            // Both rates are to the same master currency, so the factor is their ratio. With EUR
            // at 1.10 and GBP at 1.25 to USD, one EUR is 1.10 / 1.25 = 0.88 GBP.
            return currencyToMaster.Value.Value / baseToMaster.Value.Value;
        }

        public IEnumerator<CurrencyData> GetEnumerator()
        {
            return _rates.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <returns>The master currency of the FCM and the rate of <paramref name="currency"/> to it, or null when unknown.</returns>
        private KeyValuePair<string, decimal>? getRateToMaster(int fcmId, string currency)
        {
            // The first matching row of the FCM wins; asking for the master currency itself gives
            // 1.
            foreach (var rate in _rates.Where(rate => rate.FcmId == fcmId))
            {
                if (string.Equals(rate.Currency, currency, StringComparison.OrdinalIgnoreCase))
                {
                    return new KeyValuePair<string, decimal>(rate.MasterCurrency, rate.RateToMaster);
                }
                if (string.Equals(rate.MasterCurrency, currency, StringComparison.OrdinalIgnoreCase))
                {
                    return new KeyValuePair<string, decimal>(rate.MasterCurrency, 1m);
                }
            }
            return null;
        }

        private void processResponse(S2CQueryResponse response)
        {
            if (response == null || response.MessageId != _queryId || _receivedRates == null)
            {
                return;
            }
            if (response.IsError())
            {
                ComponentHome<ILogger>.GetComponent().Error("Currency rates request failed: " + response.FailureMessage);
            }
            else if (response.IsDList())
            {
                _receivedRates.AddRange(new CurrencyResponse(response.DList).GetCurrencies());
            }
            // An error ends the request like the last chunk does; otherwise the method waits for
            // more chunks.
            if (!response.IsLastChunk() && !response.IsError())
            {
                return;
            }
            // After an error the previous rates stay in use, but the request still completes and
            // Changed is raised.
            if (!response.IsError())
            {
                _rates = _receivedRates;
            }
            StopRequest();
            DataCompleted = true;
            var handler = Changed;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
