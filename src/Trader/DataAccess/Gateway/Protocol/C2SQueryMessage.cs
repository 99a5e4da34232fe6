/*
 * Base for client queries. Each instance gets a fresh Guid, and subclasses place their query body
 * in _rawMessage. CreateDoc wraps that body in a GatewayQuery keyed by the Guid before handing on
 * to the request base. The static helpers build the column, sort and filter pieces used inside
 * those bodies.
 */
using System;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    public abstract class C2SQueryMessage : GatewayRequestMessage
    {
        public Guid MessageId;

        protected object _rawMessage;

        protected C2SQueryMessage()
        {
            _rawMessage = null;
            MessageId = Guid.NewGuid();
        }

        /// <summary>
        /// Subclasses must assign _rawMessage before calling this; otherwise the query goes out
        /// with a null Item.
        /// </summary>
        protected override GatewayXmlRoot CreateDoc()
        {
            var query = new GatewayQuery
                {
                    QueryId = MessageId.ToString(),
                    Item = _rawMessage
                };
            ClientToServerItem = query;
            return base.CreateDoc();
        }

        protected static QCOLUMNType createColumn(string columnName)
        {
            return new QCOLUMNType
                {
                    name = columnName
                };
        }

        protected QSORTCOLType createSortColumn(string columnName, QSORTCOLTypeDir sortDirection)
        {
            return new QSORTCOLType
            {
                colname = columnName,
                dir = sortDirection,
            };
        }

        /// <summary>
        /// Wraps a single leaf comparison as a whole filter expression, e.g. column "fcmid", value
        /// "3", operation eq.
        /// </summary>
        protected static QFLTEXPRType createExpressionWithLeaf(string column, string expressionValue, QFLTLEAFTypeLeafop operation)
        {
            return new QFLTEXPRType
                            {
                                Item = createLeaf(column, expressionValue, operation)
                            };
        }

        protected static QFLTLEAFType createLeaf(string column, string expressionValue, QFLTLEAFTypeLeafop operation)
        {
            return new QFLTLEAFType
                {
                    colname = column,
                    leafop = operation,
                    value = expressionValue
                };
        }
    }
}
