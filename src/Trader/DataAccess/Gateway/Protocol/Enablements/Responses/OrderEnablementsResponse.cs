/*
 * Reads, for each FCM and instrument, the string of enabled order codes, from a gateway list or
 * from the tab-separated cache text. It writes enablements back in the same column order, so
 * cached text round-trips through FromTabulatedData.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements.Responses
{
    /// <summary>
    /// The orders enabled for instruments of FCMs: one instrument of an FCM a row, its enablements a string of codes.
    /// </summary>
    public sealed class OrderEnablementsResponse : DataListResponseBase
    {
        /// <summary>
        /// These are the indexes used by GetData (0 FCM id, 1 instrument, 2 enablement codes), and
        /// ToTabulatedData writes in the same order.
        /// </summary>
        internal static readonly string[] Columns =
        {
            OrderEnablementsXMLColumns.FCMID_columnName, OrderEnablementsXMLColumns.Instrument_columnName,
            OrderEnablementsXMLColumns.Enablements_columnName
        };

        public OrderEnablementsResponse(GatewayDataList dataList)
            : base(dataList, Columns)
        {
        }

        private OrderEnablementsResponse(string tabulatedData)
            : base(tabulatedData, Columns)
        {
        }

        public static OrderEnablementsResponse FromTabulatedData(string tabulatedData)
        {
            return new OrderEnablementsResponse(tabulatedData);
        }

        public static void ToTabulatedData(IEnumerable<InstrumentEnablement> enablements, ChunkedStringBuilder builder)
        {
            AppendTabulatedRows(enablements.Select(enablement => new[]
                {
                    enablement.FcmId.ToString(CultureInfo.InvariantCulture), enablement.Symbol, enablement.EnabledOrders
                }), builder);
        }

        public List<InstrumentEnablement> GetData()
        {
            // The FCM id is converted to an int, and the codes string is kept as it stands, not
            // parsed.
            return Rows.Select(values => new InstrumentEnablement(values[1], values[2], GatewayUtilities.ConvertIntFromGWFormat(values[0]))).ToList();
        }
    }
}
