/*
 * Reads the instruments allowed to accounts, with their display price scales, either from a
 * gateway list or from the tab-separated cache text. It also writes enablements back into that
 * text. ToTabulatedData writes the fields in the order of Columns, so text it produced reads back
 * through FromTabulatedData into the same three values a row.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements.Responses
{
    /// <summary>
    /// The instruments allowed to accounts, with their display price scales: one instrument of an account a row.
    /// </summary>
    public sealed class AccountInstrumentsResponse : DataListResponseBase
    {
        internal static readonly string[] Columns =
        {
            AccountInstrumentsXMLColumns.AccountID_columnName, AccountInstrumentsXMLColumns.Instrument_columnName,
            AccountInstrumentsXMLColumns.DisplayScale_columnName
        };

        public AccountInstrumentsResponse(GatewayDataList dataList)
            : base(dataList, Columns)
        {
        }

        private AccountInstrumentsResponse(string tabulatedData)
            : base(tabulatedData, Columns)
        {
        }

        public static AccountInstrumentsResponse FromTabulatedData(string tabulatedData)
        {
            return new AccountInstrumentsResponse(tabulatedData);
        }

        public static void ToTabulatedData(IEnumerable<InstrumentEnablement> enablements, ChunkedStringBuilder builder)
        {
            // Numbers are written with the invariant culture so the cache text parses the same
            // under any machine culture; for example, account 12, symbol X and scale 2 give the
            // fields "12", "X" and "2", joined by tabs.
            AppendTabulatedRows(enablements.Select(enablement => new[]
                {
                    enablement.AccountId.ToString(CultureInfo.InvariantCulture), enablement.Symbol,
                    enablement.PriceScale.ToString(CultureInfo.InvariantCulture)
                }), builder);
        }

        public List<InstrumentEnablement> GetData()
        {
            // Unlike the lazy readers, this builds a new list at once, so conversion errors are
            // raised during the call.
            return Rows.Select(values => new InstrumentEnablement(GatewayUtilities.ConvertIntFromGWFormat(values[0]), values[1],
                GatewayUtilities.ConvertIntFromGWFormat(values[2]))).ToList();
        }
    }
}
