using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    /// <summary>
    /// A gateway data list read by column names. Its rows can also be written to, and read back from,
    /// tab-separated text (the form kept in the local cache).
    /// </summary>
    public abstract class DataListResponseBase
    {
        private const char COLUMN_SEPARATOR = '\t';
        private const char ROW_SEPARATOR = '\n';

        /// <summary>
        /// Values of each row, in the order of the columns the response reads.
        /// </summary>
        protected readonly List<string[]> Rows;

        /// <param name="dataList">The data list, or null when the answer holds none.</param>
        /// <param name="columns">Names of the columns to read.</param>
        /// <exception cref="ArgumentException">A column is missing in a list that has rows.</exception>
        protected DataListResponseBase(GatewayDataList dataList, string[] columns)
        {
            // An absent or row-less list gives empty Rows without looking up any columns. A
            // missing column therefore throws only when rows exist.
            Rows = dataList == null || dataList.Rows == null || dataList.Rows.Length == 0
                ? new List<string[]>()
                : dataList.GetColumns(columns).ToList();
        }

        protected DataListResponseBase(string tabulatedData, string[] columns)
        {
            // Blank lines are dropped. A line whose field count differs from the column count is
            // skipped, so text cached with another column set reads back as fewer rows.
            Rows = tabulatedData
                .Split(new[] { ROW_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Split(COLUMN_SEPARATOR))
                .Where(values => values.Length == columns.Length)
                .ToList();
        }

        /// <summary>
        /// Appends the rows to cached text.
        /// </summary>
        public void ToTabulatedData(ChunkedStringBuilder builder)
        {
            AppendTabulatedRows(Rows, builder);
        }

        protected static void AppendTabulatedRows(IEnumerable<string[]> rows, ChunkedStringBuilder builder)
        {
            foreach (var values in rows)
            {
                // Values are joined without escaping, so they must hold no tab or newline to read
                // back as the same row.
                builder.Append(string.Join(COLUMN_SEPARATOR.ToString(), values) + ROW_SEPARATOR);
            }
        }
    }
}
