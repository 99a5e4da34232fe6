/*
 * Holds one FCM's rate from a currency to its master currency. Both codes are upper-cased on
 * construction, and instances sort by FCM id, then currency, then master currency.
 */
using System;
using System.Globalization;

namespace QUAREVIA.Trader.DataAccess.Gateway {
    public sealed class CurrencyData : IComparable<CurrencyData> {
        public const string DEFAULT_CURRENCY = "USD";

        public CurrencyData(int fcmId, string currency, string masterCurrency, decimal rateToMaster) {
            FcmId = fcmId;
            // Invariant culture gives the same upper-casing on every machine locale, so "usd"
            // always becomes "USD". A null code throws here.
            Currency = currency.ToUpper(CultureInfo.InvariantCulture);
            MasterCurrency = masterCurrency.ToUpper(CultureInfo.InvariantCulture);
            RateToMaster = rateToMaster;
        }

        public int FcmId { get; private set; }
        public string Currency { get; private set; }
        public string MasterCurrency { get; private set; }
        public decimal RateToMaster { get; private set; }

        #region IComparable<CurrencyData> interface implementation

        public int CompareTo(CurrencyData other) {
            // A null other sorts before any instance.
            if (other == null)
                return 1;

            int result = FcmId.CompareTo(other.FcmId);
            if (result == 0) {
                result = Currency.CompareTo(other.Currency);
                if (result == 0)
                    result = MasterCurrency.CompareTo(other.MasterCurrency);
            }
            return result;
        }
        #endregion
    }
}
