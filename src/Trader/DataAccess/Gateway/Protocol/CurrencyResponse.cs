/*
 * Turns a getcurrentcurrencyrates data list into CurrencyData items. The constructor checks the
 * list type. GetCurrencies then locates the four needed columns by name and reads each row through
 * those positions, so the server's column order does not matter.
 */
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    public sealed class CurrencyResponse
    {
        private readonly GatewayDataList _dlist;
        private int _fcmid_index;
        private int _currency_index;
        private int _rate_index;
        private int _masterCurrency_index;

        public CurrencyResponse(GatewayDataList dlist)
        {
            // A null list is accepted and later yields an empty result; a list of another type,
            // compared ignoring case, is rejected.
            if (dlist != null && !String.Equals(dlist.ListType, "getcurrentcurrencyrates", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("dltype must be getcurrentcurrencyrates");
            }
            _dlist = dlist;
        }

        public List<CurrencyData> GetCurrencies()
        {
            if (_dlist == null)
            {
                return new List<CurrencyData>(0);
            }

            // Indexes are recomputed on every call from the list's own columns.
            getColumnsIndexes(_dlist.Columns);

            if (_currency_index < 0 || _rate_index < 0 || _masterCurrency_index < 0 || _fcmid_index < 0)
            {
                throw new ApplicationException(string.Format("The response to the {0} query was missing one or more expected columns", "getcurrentcurrencyrates"));
            }

            List<CurrencyData> allCurrencies = new List<CurrencyData>();

            foreach (var data in _dlist.GetData())
            {
                if (EnumerableUtility.IsNullOrEmpty(data))
                {
                    throw new ApplicationException(string.Format("null item received in currencies response"));
                }

                var dataArray = data.ToArray();
                // The rate passes through the gateway price parser and then
                // ScaledPrice.GetDecimalPriceSafe.
                var rate = ScaledPrice.GetDecimalPriceSafe(GatewayUtilities.ConvertPriceFromGWFormat(dataArray[_rate_index]));
                var currency = dataArray[_currency_index];
                var masterCurrency = dataArray[_masterCurrency_index];

                // int.Parse throws FormatException if the fcmid cell is not a plain integer.
                CurrencyData fcmCurrency = new CurrencyData(int.Parse(dataArray[_fcmid_index]), currency, masterCurrency, rate);
                allCurrencies.Add(fcmCurrency);
            }

            return allCurrencies;
        }

        /// <summary>
        /// All four indexes are reset to -1 first, so a column missing from this list is reported
        /// instead of keeping a position from an earlier call. Name matching is exact and
        /// case-sensitive. Unknown columns are ignored, and a repeated name keeps its last
        /// position. With columns fcmid, currency, rate, mastercurrency the indexes become 0, 1, 2
        /// and 3.
        /// </summary>
        private void getColumnsIndexes(QCOLUMNType[] cols)
        {
            if (cols == null)
            {
                throw new ArgumentNullException("cols");
            }
            if (cols.Length == 0)
            {
                throw new ArgumentException("Columns array is empty", "cols");
            }

            // Fill indexes
            _fcmid_index = -1;
            _currency_index = -1;
            _masterCurrency_index = -1;
            _rate_index = -1;

            for (int i = 0; i < cols.Length; ++i)
            {
                switch (cols[i].name)
                {
                    case "currency":
                        _currency_index = i;
                        break;
                    case "rate":
                        _rate_index = i;
                        break;
                    case "mastercurrency":
                        _masterCurrency_index = i;
                        break;
                    case "fcmid":
                        _fcmid_index = i;
                        break;

                }
            }
        }

    }
}
