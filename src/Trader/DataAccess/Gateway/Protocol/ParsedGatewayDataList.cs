using System.Collections.Generic;
using System.Linq;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    /// <summary>
    /// Rows of a gateway data list already split into values (the part of a list that concerns one account).
    /// </summary>
    public sealed class ParsedGatewayDataList
    {
        public string ListType { get; set; }

        public QCOLUMNType[] Columns { get; set; }

        public IList<IList<string>> Rows { get; set; }

        /// <summary>
        /// The rows as a gateway data list, to be read by column names.
        /// </summary>
        public GatewayDataList ToDataList()
        {
            // A null Rows gives an empty row array rather than null. Each row is copied into its
            // own array when this runs, so later edits to Rows do not reach the result.
            return new GatewayDataList
            {
                ListType = ListType,
                Columns = Columns,
                Rows = (Rows ?? new List<IList<string>>()).Select(row => new GatewayDataRow { Values = row.ToArray() }).ToArray()
            };
        }
    }
}
