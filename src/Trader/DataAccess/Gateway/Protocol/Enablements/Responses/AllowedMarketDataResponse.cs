using System.Collections.Generic;
using System.Globalization;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements.Responses
{
    /// <summary>
    /// The market data the trader may receive: one exchange (by id) or one symbol a row, with its entitlement flags.
    /// </summary>
    public sealed class AllowedMarketDataResponse : DataListResponseBase
    {
        internal static readonly string[] Columns =
        {
            AllowedMarketDataXMLColumns.IsExchange_columnName, AllowedMarketDataXMLColumns.Identifier_columnName,
            AllowedMarketDataXMLColumns.EntitlementType_columnName
        };

        public AllowedMarketDataResponse(GatewayDataList dataList)
            : base(dataList, Columns)
        {
        }

        public AllowedMarketDataResponse(string tabulatedData)
            : base(tabulatedData, Columns)
        {
        }

        /// <summary>
        /// Adds the entitlements of the rows to those of the exchanges and of the symbols.
        /// </summary>
        public void ApplyEntitlementTypes(Dictionary<int, EntitlementType> exchangeEntitlements, Dictionary<string, EntitlementType> symbolEntitlements)
        {
            // Flags are ORed into those already present, so repeated rows and several responses
            // accumulate. A non-numeric flag or exchange id makes int.Parse throw FormatException.
            foreach (var values in Rows)
            {
                var entitlement = (EntitlementType)int.Parse(values[2], CultureInfo.InvariantCulture);
                // "1" marks an exchange row whose identifier is a numeric id. Any other value
                // treats the identifier as a symbol.
                if (values[0] == "1")
                {
                    int exchangeId = int.Parse(values[1], CultureInfo.InvariantCulture);
                    EntitlementType known;
                    // A missing key leaves known at 0, so the row's flags are stored as they are.
                    exchangeEntitlements.TryGetValue(exchangeId, out known);
                    exchangeEntitlements[exchangeId] = known | entitlement;
                }
                else
                {
                    EntitlementType known;
                    symbolEntitlements.TryGetValue(values[1], out known);
                    symbolEntitlements[values[1]] = known | entitlement;
                }
            }
        }
    }
}
