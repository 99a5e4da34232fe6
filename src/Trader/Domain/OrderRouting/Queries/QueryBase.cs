using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Queries
{
    /// <summary>
    /// Represents base for queries.
    /// </summary>
    /// <typeparam name="TItem">Item to be received in this query.</typeparam>
    public abstract partial class QueryBase<TItem>
    {
        /// <summary>
        /// Underlying message, to be sent to the gateway, produced by the derived classes.
        /// </summary>
        protected readonly C2SQueryMessage Message;
        
        /// <summary>
        /// Null means no linked queries, and then completion depends on this query's own response
        /// alone.
        /// </summary>
        private List<QueryBase<TItem>> _linkedQueries;

        /// <summary>
        /// Completes query with true result. For the cases when no query message is needed at all. Should be called only in constructor (before returning to AccountManager).
        /// </summary>
        protected void SetNoDataRequired()
        {
            // Both flags are needed because DataComplete requires each of them; linked queries
            // still gate completion.
            ResponseReceived = true;
            ResponseSuccessful = true;
        }

        /// <summary>
        /// Processes query completed event from self and linked queries, unsubscribes from happened events. Raises event only for self query.
        /// </summary>
        private void processQueryCompleted()
        {
            // Does nothing until this query and every linked query are complete, so partial chunks
            // raise no event.
            if(DataComplete)
            {
                unsubscribeFromLinkedQueries();
                ComponentHome<ILogger>.GetComponent().Debug("OrderBook: QueryCompleted " + Message.MessageId);
                // Copied to a local so an unsubscribe between the null check and the call cannot
                // leave a null handler.
                var handler = QueryCompleted;
                if(handler != null)
                {
                    handler();
                }
            }
        }

        /// <summary>
        /// Indicates that response for query was received.
        /// </summary>
        public bool ResponseReceived { get; private set; }
        /// <summary>
        /// Indicates successful response for query.
        /// </summary>
        public bool ResponseSuccessful { get; private set; }
        /// <summary>
        /// Indicates that query is completed and all data has been collected. I.e. response was received, linked queries were completed (if any).
        /// </summary>
        public bool DataComplete { [DebuggerStepThrough] get { return ResponseReceived && ResponseSuccessful && areLinkedQueriesCompleted(); } }
        
        /// <summary>
        /// Checks whether all lined queries were completed.
        /// </summary>
        /// <returns>True if all are completed or there are no linked queries.</returns>
        private bool areLinkedQueriesCompleted()
        {
            // check linked queries
            if(_linkedQueries != null)
            {
                // Recursive: a linked query counts only when its own linked queries are complete
                // as well; an empty list yields true.
                return _linkedQueries.All(q => q.DataComplete); // query not completed until all linked are completed
            }
            return true;
        }

        /// <summary>
        /// Gets program-wide unique id for the query. 
        /// </summary>
        public Guid QueryGuid { [DebuggerStepThrough] get { return Message.MessageId; } }
        /// <summary>
        /// Event to be raised when query is completed, also for linked query is completed
        /// </summary>
        public event Action QueryCompleted;
        /// <summary>
        /// Method to apply query response from server.
        /// </summary>
        /// <param name="queryResponseMessage"></param>
        public void ApplyQueryResponse(S2CQueryResponse queryResponseMessage)
        {
            // True only for the last chunk, so DataComplete stays false while earlier chunks
            // arrive.
            ResponseReceived = queryResponseMessage.IsLastChunk();
            // int.MinValue marks success; any other ErrorCode, including zero, counts as a
            // failure.
            ResponseSuccessful = queryResponseMessage.ErrorCode == int.MinValue;
            if(!ResponseSuccessful)
            {
                ComponentHome<ILogger>.GetComponent().Error(string.Format("Gateway query error for message {0}, error {1}: {2}", queryResponseMessage.MessageId, queryResponseMessage.ErrorCode, queryResponseMessage.FailureMessage));
            }
            // Called for every chunk, but the event is raised only once DataComplete is true.
            processQueryCompleted();
        }
    }
}
