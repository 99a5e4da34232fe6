// Stand-in: the data lists of the trading platform's gateway (balances, positions, fills, enablements, currency rates,
// risk parameters, collateral) that the stand-in gateway answers the data list queries from (read from gateway.txt; its order
// book adds the fills it makes).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.StandInServers
{
    public sealed class GatewayTables
    {
        /// <summary>Columns that tie a row to one account: the answer gives only the rows of the trader's accounts.</summary>
        private static readonly string[] _accountColumns = { "gwacctid", "acctid" };

        private readonly Dictionary<string, List<string>> _columns = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, List<string[]>> _rows = new Dictionary<string, List<string[]>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reads the "table name column..." and "row name value..." facts of a gateway file ("-" is an empty value).
        /// Without a path, reads gateway.txt beside this assembly.
        /// </summary>
        public static GatewayTables Load(string path = null)
        {
            path = path ?? Path.Combine(Path.GetDirectoryName(typeof(GatewayTables).Assembly.Location), "gateway.txt");
            var tables = new GatewayTables();
            foreach (string[] fields in ReadFacts(path).Where(fields => fields.Length > 1))
            {
                string[] values = fields.Skip(2).Select(value => value == "-" ? string.Empty : value).ToArray();
                if (fields[0] == "table")
                {
                    tables._columns[fields[1]] = values.ToList();
                    tables._rows[fields[1]] = new List<string[]>();
                }
                else if (fields[0] == "row")
                {
                    if (!tables._columns.ContainsKey(fields[1]) || values.Length != tables._columns[fields[1]].Count)
                    {
                        throw new InvalidDataException(path + ": a row of " + fields[1] + " does not match its table.");
                    }
                    tables._rows[fields[1]].Add(values);
                }
            }
            return tables;
        }

        /// <summary>The facts of a data file: the fields of each line, separated by tabs or spaces; # starts a comment.</summary>
        internal static IEnumerable<string[]> ReadFacts(string path)
        {
            return File.ReadAllLines(path).Select(line => line.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(fields => fields.Length > 0);
        }

        /// <summary>
        /// The value of a column in the rows of a table where the key columns have the key values; sets it and returns how
        /// many rows changed.
        /// </summary>
        public int Set(string table, string column, string value, params KeyValuePair<string, string>[] keys)
        {
            lock (_rows)
            {
                List<string> columns = _columns[table];
                string[][] rows = _rows[table].Where(row => keys.All(key => row[columns.IndexOf(key.Key)] == key.Value)).ToArray();
                foreach (string[] row in rows)
                {
                    row[columns.IndexOf(column)] = value;
                }
                return rows.Length;
            }
        }

        /// <summary>Adds a row to a table: its values by column name (a column not given is empty).</summary>
        public void Add(string table, IDictionary<string, string> values)
        {
            lock (_rows)
            {
                _rows[table].Add(_columns[table].Select(column => values.ContainsKey(column) ? values[column] : string.Empty).ToArray());
            }
        }

        /// <summary>The rows of a table (all its columns) where a column has a value.</summary>
        public string[][] Find(string table, string column, string value)
        {
            lock (_rows)
            {
                List<string> columns;
                if (!_columns.TryGetValue(table, out columns))
                {
                    return new string[0][];
                }
                return _rows[table].Where(row => row[columns.IndexOf(column)] == value).Select(row => row.ToArray()).ToArray();
            }
        }

        public string[] Columns(string table)
        {
            return _columns[table].ToArray();
        }

        /// <summary>
        /// The answer to a data list query: the rows of its table for the accounts it lists (by default all the trader's
        /// accounts) that pass its filter, in its sort order, with the columns it asks (a column the table lacks is empty).
        /// Null when the stand-in has no such table.
        /// </summary>
        public GatewayDataList Answer(QLISTType query, ICollection<string> traderAccounts)
        {
            List<string> columns;
            if (!_columns.TryGetValue(query.qtype ?? string.Empty, out columns))
            {
                return null;
            }
            QCOLUMNType[] asked = query.QCOLUMN ?? columns.Select(name => new QCOLUMNType { name = name }).ToArray();
            ICollection<string> accounts = query.ACCTID == null ? traderAccounts : query.ACCTID.Select(id => id.Value).Where(traderAccounts.Contains).ToArray();
            int accountIndex = columns.FindIndex(name => _accountColumns.Contains(name, StringComparer.OrdinalIgnoreCase));
            Func<string[], string, string> value = (row, name) =>
            {
                int index = columns.FindIndex(column => string.Equals(column, name, StringComparison.OrdinalIgnoreCase));
                return index < 0 ? string.Empty : row[index];
            };
            IEnumerable<string[]> rows;
            lock (_rows)
            {
                rows = _rows[query.qtype].Where(row => accountIndex < 0 || accounts.Contains(row[accountIndex]))
                    .Where(row => query.QLISTFLT == null || passes(query.QLISTFLT.QFLTEXPR, row, value)).Select(row => row.ToArray()).ToList();
            }
            return new GatewayDataList
            {
                ListType = query.qtype,
                Columns = asked,
                Rows = rows.Select(row => new GatewayDataRow { Values = asked.Select(column => value(row, column.name)).ToArray() }).ToArray()
            };
        }

        private static bool passes(QFLTEXPRType expression, string[] row, Func<string[], string, string> value)
        {
            if (expression == null || expression.Item == null)
            {
                return true;
            }
            var leaf = expression.Item as QFLTLEAFType;
            if (leaf != null)
            {
                return string.Equals(value(row, leaf.colname), leaf.value, StringComparison.OrdinalIgnoreCase);
            }
            var node = (QFLTNODEType)expression.Item;
            QFLTEXPRType[] children = node.QFLTEXPR ?? new QFLTEXPRType[0];
            return node.nodeop == QFLTNODETypeNodeop.or ? children.Any(child => passes(child, row, value)) : children.All(child => passes(child, row, value));
        }
    }
}
