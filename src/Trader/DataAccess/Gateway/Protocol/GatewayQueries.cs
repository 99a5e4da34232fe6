/*
 * Defines the XML shapes of gateway queries and their responses. Building a GatewayQuery with an
 * item gives it a fresh id, and each GatewayQueryResponse is routed back by comparing ids in
 * Match. A query's answer can arrive in several chunks: Match passes every matching chunk to the
 * handler and reports completion only on the last one. A data list query combines a column list, a
 * tree of filter nodes and leaves, and sort columns. A returned data list can be read row by row
 * or reordered by column names through GetColumns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    // Queries (C2SQUERY) and their responses (S2CQUERYRESPONSE): data lists (QLIST/DLIST) and order queries.

    [Serializable]
    public class GatewayQuery : GatewayClientToServer.RequestBase
    {
        /// <summary>
        /// Responses carry this id back, and Match compares it by exact string equality.
        /// </summary>
        [XmlAttribute("queryid")]
        public string QueryId;

        /// <summary>
        /// The serializer writes the element name that matches Item's runtime type, so only these
        /// three types can be sent as a query.
        /// </summary>
        [XmlElement("QLIST", typeof(QLISTType))]
        [XmlElement("CURDAYORDERS", typeof(GatewayQueryCurrentDayOrder))]
        [XmlElement("HISTORDERS", typeof(GatewayQueryHistoricalOrder))]
        public object Item;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor; an instance made this way has a
        /// null QueryId until one is assigned.
        /// </summary>
        public GatewayQuery()
        {
        }

        public GatewayQuery(object item)
        {
            // A new Guid per query keeps ids distinct, so chunks of concurrent queries are not
            // mixed up in Match.
            QueryId = Guid.NewGuid().ToString();
            Item = item;
        }
    }

    [Serializable]
    public class GatewayQueryResponse : GatewayServerToClient.ResponseBase
    {
        [XmlAttribute("queryid")]
        public string QueryId;

        [XmlAttribute("errorcode")]
        public string ErrorCode;

        /// <summary>
        /// Only a chunk whose value is GatewayBoolean.Item1 counts as last, because that is the
        /// only value ToBoolean maps to true.
        /// </summary>
        [XmlAttribute("lastchunk")]
        public GatewayBoolean IsLastChunk;

        [XmlElement("MSG")]
        public GatewayMessageText Message;

        [XmlElement("DLIST", typeof(GatewayDataList))]
        [XmlElement("OS", typeof(GatewayOrderStatusMessage))]
        public object[] Items;

        /// <summary>
        /// A response for another query leaves the handler uncalled. For example, a query answered
        /// by three chunks flagged 0, 0, 1 gets its handler called three times, and Match returns
        /// false, false, true.
        /// </summary>
        public override bool Match(GatewayQuery request, Action<GatewayQueryResponse> handler)
        {
            if (QueryId != request.QueryId)
            {
                return false;
            }
            handler(this);
            return IsLastChunk.ToBoolean();
        }
    }

    /// <summary>
    /// A data list query: the list type, its columns, an account list, a filter and a sort order.
    /// </summary>
    [Serializable]
    public class QLISTType
    {
        [XmlAttribute]
        public string qtype;

        [XmlElement("ACCTID")]
        public GatewayAccountId[] ACCTID;

        [XmlElement]
        public QCOLUMNType[] QCOLUMN;

        [XmlElement]
        public QLISTFLTType QLISTFLT;

        [XmlElement]
        public QLISTSORTType QLISTSORT;
    }

    [Serializable]
    public class QCOLUMNType
    {
        [XmlAttribute]
        public string name;

        internal static QCOLUMNType[] Create(IEnumerable<string> names)
        {
            // One column per name, in the given order; duplicate names stay duplicated.
            return names.Select(columnName => new QCOLUMNType { name = columnName }).ToArray();
        }
    }

    [Serializable]
    public class QLISTFLTType
    {
        [XmlElement]
        public QFLTEXPRType QFLTEXPR;
    }

    /// <summary>
    /// A filter expression: a node (and/or of expressions) or a leaf (a column compared to a value).
    /// </summary>
    [Serializable]
    public class QFLTEXPRType
    {
        /// <summary>
        /// Nesting QFLTEXPR inside QFLTNODE builds a filter tree whose leaves each compare one
        /// column to a value.
        /// </summary>
        [XmlElement("QFLTNODE", typeof(QFLTNODEType))]
        [XmlElement("QFLTLEAF", typeof(QFLTLEAFType))]
        public object Item;
    }

    [Serializable]
    public class QFLTNODEType
    {
        [XmlAttribute]
        public QFLTNODETypeNodeop nodeop;

        /// <summary>
        /// The child expressions are combined by nodeop.
        /// </summary>
        [XmlElement]
        public QFLTEXPRType[] QFLTEXPR;
    }

    [Serializable]
    public class QFLTLEAFType
    {
        [XmlAttribute]
        public string colname;

        [XmlAttribute]
        public QFLTLEAFTypeLeafop leafop;

        [XmlAttribute]
        public string value;
    }

    [Serializable]
    public class QLISTSORTType
    {
        [XmlElement]
        public QSORTCOLType[] QSORTCOL;
    }

    [Serializable]
    public class QSORTCOLType
    {
        [XmlAttribute]
        public string colname;

        [XmlAttribute]
        public QSORTCOLTypeDir dir;
    }

    /// <summary>
    /// A data list (DLIST): its type, its columns and its rows of values.
    /// </summary>
    [Serializable]
    public class GatewayDataList
    {
        [XmlAttribute("dltype")]
        public string ListType;

        [XmlElement("QCOLUMN")]
        public QCOLUMNType[] Columns;

        [XmlElement("ROW")]
        public GatewayDataRow[] Rows;

        /// <summary>
        /// Values of the rows, in the order of the columns.
        /// </summary>
        public IEnumerable<IEnumerable<string>> GetData()
        {
            // Rows is null when the list had no ROW elements, which yields no rows rather than an
            // exception.
            if (Rows == null)
            {
                return Enumerable.Empty<IEnumerable<string>>();
            }
            // A row without V elements yields an empty sequence. The projection is lazy and runs
            // only when enumerated.
            return Rows.Select(row => (IEnumerable<string>)(row.Values ?? new string[0]));
        }

        /// <summary>
        /// Values of the rows in the named columns, in the order of the names.
        /// </summary>
        /// <exception cref="ArgumentException">A column is missing in the list.</exception>
        internal IEnumerable<string[]> GetColumns(string[] columnNames)
        {
            // A list without columns makes every requested name missing, so the call throws.
            var columns = Columns ?? new QCOLUMNType[0];
            // FindIndex returns the first match or -1. For example, columns [A, B, C] and names
            // [C, A] give indexes [2, 0].
            int[] indexes = columnNames.Select(name => Array.FindIndex(columns, column => column.name == name)).ToArray();
            int missing = Array.IndexOf(indexes, -1);
            // This check runs as soon as the method is called, not when the result is enumerated.
            // Only the first missing name is reported.
            if (missing >= 0)
            {
                throw new ArgumentException(string.Format("Data list {0} has no column {1}", ListType, columnNames[missing]));
            }
            // Each row is picked by the indexes, so row [x, y, z] becomes [z, x]. A row shorter
            // than an index throws IndexOutOfRangeException only while the result is enumerated.
            return GetData().Select(row => row.ToArray()).Select(values => indexes.Select(index => values[index]).ToArray());
        }
    }

    [Serializable]
    public class GatewayDataRow
    {
        [XmlElement("V")]
        public string[] Values;
    }

    [Serializable]
    public class GatewayQueryCurrentDayOrder
    {
        [XmlAttribute("filter")]
        public GatewayOrderStatusSimpleFilter Filter;

        [XmlElement("ACCTID")]
        public GatewayAccountId[] AccountIds;
    }

    [Serializable]
    public class GatewayQueryHistoricalOrder
    {
        [XmlElement("FILTER")]
        public GatewayQueryFilter Filter;

        [XmlElement("SORT")]
        public GatewayQuerySorting[] SortOrder;
    }

    [Serializable]
    public class GatewayQuerySorting
    {
        public enum SortCriteria
        {
            ExchangeTime,
        }

        [XmlAttribute("criteria")]
        public SortCriteria Criteria;

        [XmlAttribute("order")]
        public GatewayQuerySortOrder SortOrder;
    }

    /// <summary>
    /// Filter of a historical order query.
    /// </summary>
    [Serializable]
    public class GatewayQueryFilter
    {
        public enum OrderStatusFilter
        {
            ALL,
            NONFINAL,
            FINAL,
            FILLED,
            EXCEPTION,
            PARKED,
            CANCELLED,
        }

        [Serializable]
        public class SymbolFilter
        {
            [XmlAttribute("mask")]
            public string SymbolMask;
        }

        [Serializable]
        public class BusinessDaysToCurrent
        {
            [XmlAttribute("bd_from")]
            public string BusinessDayFrom;
        }

        private GatewayOrderSideFilter _side;

        [XmlElement("ACCTID")]
        public GatewayAccountId[] Accounts;

        [XmlAttribute("inctrans")]
        public GatewayBoolean IncludeTransactions;

        [XmlElement("SYM")]
        public SymbolFilter[] Symbols;

        /// <summary>
        /// No Specified flag goes with this attribute, so it is always written; the default is ALL,
        /// the first member.
        /// </summary>
        [XmlAttribute("ostat")]
        public OrderStatusFilter OrderStatus;

        /// <summary>
        /// Either a range from a business day up to the current one (BDTOCUR) or an explicit
        /// from/till range (BDRANGE).
        /// </summary>
        [XmlElement("BDTOCUR", typeof(BusinessDaysToCurrent))]
        [XmlElement("BDRANGE", typeof(GatewayBusinessDaysRange))]
        public object DateRange;

        [XmlAttribute("side")]
        public GatewayOrderSideFilter Side
        {
            get { return _side; }
            // Assigning any value, including the default, marks the side as specified, so
            // XmlSerializer then writes the side attribute.
            set
            {
                _side = value;
                SideSpecified = true;
            }
        }

        /// <summary>
        /// XmlSerializer uses this flag to decide whether the side attribute is written and sets it
        /// when reading one; XmlIgnore keeps the flag itself out of the XML.
        /// </summary>
        [XmlIgnore]
        public bool SideSpecified;
    }

    /// <summary>
    /// A range of business days (BDRANGE).
    /// </summary>
    [Serializable]
    public class GatewayBusinessDaysRange
    {
        [XmlAttribute("bd_from")]
        public string From;

        [XmlAttribute("bd_till")]
        public string Till;
    }
}
