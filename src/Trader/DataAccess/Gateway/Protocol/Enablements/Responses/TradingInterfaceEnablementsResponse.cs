/*
 * Builds, for each FCM id, the set of trading interfaces that stay enabled, using a gateway data
 * list of disallowed interface ids. Parse starts each requested id at All and checks the list
 * type. It then finds the two needed columns through getColumnIndices and clears one enablement
 * bit for each data row. Rows whose FCM id was not requested add a new entry with a fixed starting
 * value instead of All.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements.Responses
{
    public static class TradingInterfaceEnablementsResponse
    {
        public static Dictionary<int, TradingInterfaceEnablements> Parse(GatewayDataList list, HashSet<int> fcmIds)
        {
            // A null or empty set is rejected here, before any work is done.
            if (fcmIds.IsNullOrEmpty())
            {
                throw new ArgumentException("At least one FCM id should be present in the array", "fcmIds");
            }

            // Every requested id begins fully enabled, so ids that never appear in the list keep
            // All.
            var res = fcmIds.ToDictionary(fcmId => fcmId, fcmId => TradingInterfaceEnablements.All);
            // A missing list means nothing is disallowed, and the defaults are returned unchanged.
            if (list == null)
            {
                return res;
            }
            if (string.Compare(list.ListType, Constants.RequestName, StringComparison.OrdinalIgnoreCase) != 0)
            {
                throw new ArgumentException(string.Format("dltype must be {0}", Constants.RequestName));
            }
            int fcmIndex, tiIndex;
            // Column positions are looked up by name, so the column order in the list does not
            // matter.
            getColumnIndices(list.Columns, out fcmIndex, out tiIndex);
            foreach (var rec in list.GetData())
            {
                var record = rec.ToArray();
                var fcmId = GatewayUtilities.ConvertIntFromGWFormat(record[fcmIndex]);
                var tradingInterfaceId = GatewayUtilities.ConvertIntFromGWFormat(record[tiIndex]);
                if (!res.ContainsKey(fcmId))
                {
                    // This entry starts from this literal mask rather than from All, and the bit
                    // for this row is then cleared from it.
                    res.Add(fcmId, (TradingInterfaceEnablements)8056);
                }
                // Only ids 0 to 15 map to a bit; a larger id is logged and its row is skipped, so
                // the entry keeps its current bits.
                if (tradingInterfaceId > 15)
                {
                    var message = string.Format("Unknown id of disallowed trading interface {0}", tradingInterfaceId);
                    ComponentHome<ILogger>.GetComponent().Error(message);
                    continue;
                }
                // Each id becomes a single bit; for example, id 3 gives 1 << 3 = 8.
                var tie = (TradingInterfaceEnablements)(1 << tradingInterfaceId);
                var enablements = res[fcmId];
                // The AND with the inverse clears only that bit, so a repeated id leaves the value
                // the same.
                enablements &= ~tie;
                res[fcmId] = enablements;
            }
            return res;
        }

        /// <summary>
        /// Gives back the positions of the FCM id column and the trading interface id column, and
        /// throws when either one is missing.
        /// </summary>
        private static void getColumnIndices(QCOLUMNType[] columns, out int fcmIndex, out int tiIndex)
        {
            if (columns == null || columns.Length < 2)
            {
                throw new ArgumentException(string.Format("Columns array should contain at least {0}", 2), "columns");
            }
            // -1 marks a column as not yet found. When a name appears twice, the later position
            // wins.
            fcmIndex = tiIndex = -1;
            for (var col = 0; col < columns.Length; col++)
            {
                var name = columns[col].name;
                if (string.Compare(name, Constants.ColumnNames.FcmId, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    fcmIndex = col;
                }
                else if (string.Compare(name, Constants.ColumnNames.TradingInterfaceElementID,
                    StringComparison.OrdinalIgnoreCase) == 0)
                {
                    tiIndex = col;
                }
            }

            // Both checks run after the full scan, so each missing column is reported by name.
            if (fcmIndex == -1)
            {
                throw new ArgumentException(string.Format("Columns should contain column with the name {0}",
                    Constants.ColumnNames.FcmId), "columns");
            }
            if (tiIndex == -1)
            {
                throw new ArgumentException(string.Format("Columns should contain column with the name {0}",
                    Constants.ColumnNames.TradingInterfaceElementID), "columns");
            }
        }
    }
}
