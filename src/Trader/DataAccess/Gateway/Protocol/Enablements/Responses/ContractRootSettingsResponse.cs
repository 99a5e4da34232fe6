/*
 * Reads root settings, each saying whether a speculation type may be given to orders, from a
 * gateway list or from cache text. It writes them back as text in the same two columns.
 */
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements.Responses
{
    /// <summary>
    /// Settings of contract roots: one root a row, whether a speculation type may be given to its orders.
    /// </summary>
    public sealed class ContractRootSettingsResponse : DataListResponseBase
    {
        private static readonly string[] _columns =
        {
            ContractRootSettingsXMLColumns.ContractRootName_columnName, ContractRootSettingsXMLColumns.SpeculationTypeAllowed_columnName
        };

        public ContractRootSettingsResponse(GatewayDataList dataList)
            : base(dataList, _columns)
        {
        }

        public ContractRootSettingsResponse(string tabulatedData)
            : base(tabulatedData, _columns)
        {
        }

        public IEnumerable<ContractRootSetting> ParseData()
        {
            // The list has no position tracking column, so each setting takes the one from
            // ContractRootSetting.Default; only "1" means allowed.
            return Rows.Select(values => new ContractRootSetting(values[0], ContractRootSetting.Default.PositionTrackingType, values[1] == "1"));
        }

        public static void ToTabulatedData(IEnumerable<ContractRootSetting> settings, ChunkedStringBuilder builder)
        {
            // Writes "1" or "0", which ParseData maps back to the same flag.
            AppendTabulatedRows(settings.Select(setting => new[] { setting.ContractRootName, setting.SpeculationTypeAllowed ? "1" : "0" }), builder);
        }
    }
}
