/*
 * Builds the gateway query for the balances of the previous statement and reads each row as one
 * ResponseRow. The query uses the response's Columns array, so the indexes ResponseRow reads
 * follow that array. GetData is lazy: rows are converted, and any conversion error is raised, only
 * when the result is enumerated, and again on each enumeration.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using C = QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts.AccountBalanceXMLColumns;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts
{
    /// <summary>
    /// The query of the account balances of the previous statement ("getpreviousbalances").
    /// </summary>
    public sealed class HistoricalBalanceQuery : AccountDataQueryBase<HistoricalBalanceQuery>
    {
        protected override string RequestName
        {
            get { return C.RequestName; }
        }

        protected override string[] Columns
        {
            get { return HistoricalBalanceResponse.Columns; }
        }
    }

    /// <summary>
    /// The balances of the previous statement: one currency of an account a row.
    /// </summary>
    public sealed class HistoricalBalanceResponse : DataListResponseBase
    {
        public sealed class ResponseRow
        {
            public System.DateTime StatementDate { get; private set; }
            public string Currency { get; private set; }
            public decimal? Balance { get; private set; }
            public decimal? CashExcess { get; private set; }
            public decimal? Collaterals { get; private set; }

            internal ResponseRow(string[] values)
            {
                StatementDate = GatewayUtilities.ConvertDateTimeFromGWFormat(values[1]);
                // Upper-casing with the invariant culture makes "usd" and "USD" the same currency
                // code whatever the machine's culture.
                Currency = values[2].ToUpper(CultureInfo.InvariantCulture);
                Balance = parseAmount(values[3]);
                CashExcess = parseAmount(values[4]);
                Collaterals = parseAmount(values[5]);
            }

            /// <summary>
            /// A null or empty amount becomes null rather than zero, so a missing balance stays
            /// distinct from a balance of 0.
            /// </summary>
            private static decimal? parseAmount(string value)
            {
                return string.IsNullOrEmpty(value) ? (decimal?)null : GatewayUtilities.ConvertPriceFromGWFormatToDecimal(value);
            }
        }

        /// <summary>
        /// ResponseRow reads these by index: 1 statement date, 2 currency, and 3 to 5 the three
        /// amounts.
        /// </summary>
        internal static readonly string[] Columns =
        {
            C.GWAccountID_columnName, C.StatementDate_columnName, C.Currency_columnName, C.Balance_columnName,
            C.CashExcess_columnName, C.Collaterals_columnName
        };

        public HistoricalBalanceResponse(ParsedGatewayDataList dataList)
            : base(dataList == null ? null : dataList.ToDataList(), Columns)
        {
        }

        public IEnumerable<ResponseRow> GetData()
        {
            return Rows.Select(values => new ResponseRow(values));
        }
    }
}
