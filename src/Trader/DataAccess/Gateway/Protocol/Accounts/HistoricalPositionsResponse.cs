/*
 * Builds the gateway query for the positions open at the previous close and turns each row into a
 * TradeData of type Historical. The query reads the response's Columns array, so the indexes in
 * GetData follow its order. Rows are converted lazily, on each enumeration of GetData's result.
 */
using System.Collections.Generic;
using System.Linq;
using C = QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts.OpenPositionsXMLColumns;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts
{
    /// <summary>
    /// The query of the positions open at the previous close ("getpreviousclosepositions").
    /// </summary>
    public sealed class HistoricalPositionsQuery : AccountDataQueryBase<HistoricalPositionsQuery>
    {
        protected override string RequestName
        {
            get { return C.RequestName; }
        }

        protected override string[] Columns
        {
            get { return HistoricalPositionsResponse.Columns; }
        }
    }

    /// <summary>
    /// The positions open at the previous close: one historical trade a row.
    /// </summary>
    public sealed class HistoricalPositionsResponse : DataListResponseBase
    {
        /// <summary>
        /// Position price style of a position kept at its average price.
        /// </summary>
        private const string AVERAGE_PRICE_STYLE = "1";

        /// <summary>
        /// GetData reads by index: 4 quantity, 5 side, 6 trade date, 7 price, 9 price style, 10
        /// speculation type.
        /// </summary>
        internal static readonly string[] Columns =
        {
            C.GWAccountID_columnName, C.StatementDate_columnName, C.Contract_columnName, C.Currency_columnName, C.Quantity_columnName,
            C.Side_columnName, C.TradeDate_columnName, C.Price_columnName, C.DisplayPrice_columnName, C.PositionPriceStyleId_columnName,
            C.SpeculationType_columnName
        };

        /// <summary>
        /// A null list gives a response with no rows.
        /// </summary>
        public HistoricalPositionsResponse(ParsedGatewayDataList dataList)
            : base(dataList == null ? null : dataList.ToDataList(), Columns)
        {
        }

        public IEnumerable<TradeData> GetData()
        {
            return Rows.Select(values =>
            {
                int quantity = GatewayUtilities.ConvertIntFromGWFormat(values[4]);
                // Only "B" counts as a buy; any other side puts the quantity on the sell side.
                bool isBuy = values[5] == "B";
                // The price style flag is true only when values[9] equals AVERAGE_PRICE_STYLE; an
                // empty or any other style gives false.
                return new TradeData(GatewayUtilities.ConvertDateTimeFromGWFormat(values[6]), values[2], isBuy ? quantity : 0, isBuy ? 0 : quantity,
                    GatewayUtilities.ConvertPriceFromGWFormatToDecimal(values[7]), GatewayUtilities.ConvertIntFromGWFormat(values[0]),
                    TradeType.Historical, values[3], values[8], GatewayUtilities.ConvertDateTimeFromGWFormat(values[1]),
                    values[9] == AVERAGE_PRICE_STYLE, GatewayUtilities.ConvertSpeculationTypeFromGWFormat(values[10]));
            });
        }
    }
}
