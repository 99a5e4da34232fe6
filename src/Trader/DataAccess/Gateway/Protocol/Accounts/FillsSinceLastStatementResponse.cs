/*
 * Builds the gateway query for the fills since the last statement and turns its rows into
 * TradeData objects. The query takes its column list from the response's Columns array, so the row
 * indexes used in GetData follow that array's order. The base class picks those columns out of the
 * gateway list, and a null list gives no rows.
 */
using System.Collections.Generic;
using System.Linq;
using C = QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts.CurrentDayFillsXMLColumns;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts
{
    /// <summary>
    /// The query of the fills since the last statement ("getcurrentdayfills").
    /// </summary>
    public sealed class FillsSinceLastStatementQuery : AccountDataQueryBase<FillsSinceLastStatementQuery>
    {
        protected override string RequestName
        {
            get { return C.RequestName; }
        }

        protected override string[] Columns
        {
            get { return FillsSinceLastStatementResponse.Columns; }
        }
    }

    /// <summary>
    /// The fills since the last statement: one trade a row.
    /// </summary>
    public sealed class FillsSinceLastStatementResponse : DataListResponseBase
    {
        /// <summary>
        /// GetData reads each value by its index here (0 account, 3 quantity, 4 side, 5 trade date,
        /// 12 leg number, 15 speculation type), so reordering this array means changing those
        /// indexes too.
        /// </summary>
        internal static readonly string[] Columns =
        {
            C.GWAccountID_columnName, C.Contract_columnName, C.Currency_columnName, C.Quantity_columnName, C.Side_columnName,
            C.TradeDate_columnName, C.Price_columnName, C.TradeID_columnName, C.OrderID_columnName, C.TransactionID_columnName,
            C.StatementDate_columnName, C.DisplayPrice_columnName, C.LegNumber_columnName, C.ExchangeContractName_columnName,
            C.TraderFullName_columnName, C.SpeculationType_columnName
        };

        public FillsSinceLastStatementResponse(ParsedGatewayDataList dataList)
            : base(dataList == null ? null : dataList.ToDataList(), Columns)
        {
        }

        public IEnumerable<TradeData> GetData()
        {
            // The Select is lazy: rows are converted, and any conversion error is raised, only
            // when the result is enumerated, and again on each enumeration.
            return Rows.Select(values =>
            {
                int quantity = GatewayUtilities.ConvertIntFromGWFormat(values[3]);
                // Only "B" counts as a buy, so any other side is a sell; for example, quantity 5
                // with side "S" gives buy 0 and sell 5.
                bool isBuy = values[4] == "B";
                // int.MinValue is taken to mean no leg number and is replaced by
                // TradeData.DEFAULT_LEG_NUMBER.
                int legNumber = GatewayUtilities.ConvertIntFromGWFormatOptional(values[12]);
                return new TradeData(GatewayUtilities.ConvertDateTimeFromGWFormat(values[5]), values[1],
                    isBuy ? quantity : 0, isBuy ? 0 : quantity, GatewayUtilities.ConvertPriceFromGWFormatToDecimal(values[6]),
                    GatewayUtilities.ConvertIntFromGWFormat(values[0]), values[7], values[9], values[8], TradeType.Today, values[2], values[11],
                    legNumber == int.MinValue ? TradeData.DEFAULT_LEG_NUMBER : legNumber, values[13], values[14],
                    GatewayUtilities.ConvertDateTimeFromGWFormat(values[10]), GatewayUtilities.ConvertSpeculationTypeFromGWFormat(values[15]));
            });
        }
    }
}
