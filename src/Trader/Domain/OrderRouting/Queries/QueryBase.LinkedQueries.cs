using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.Domain.OrderRouting.Queries
{
    public abstract partial class QueryBase<TItem>
    {
        /// <summary>
        /// Creates a query for a message; it completes when its own response and all the linked queries are complete.
        /// </summary>
        /// <param name="message">Query message to be sent to the gateway.</param>
        /// <param name="linkedQueries">Queries that must complete too, or null.</param>
        protected QueryBase(C2SQueryMessage message, List<QueryBase<TItem>> linkedQueries)
        {
            Message = message;
            // An empty list is treated like null: nothing is kept and no completion handler is
            // attached.
            if (linkedQueries != null && linkedQueries.Count > 0)
            {
                _linkedQueries = linkedQueries;
                foreach (var linkedQuery in _linkedQueries)
                {
                    // Every linked query's completion calls back into this one, and the handler
                    // stays attached until unsubscribeFromLinkedQueries removes it.
                    linkedQuery.QueryCompleted += processQueryCompleted;
                }
            }
        }

        private void unsubscribeFromLinkedQueries()
        {
            if (_linkedQueries == null)
            {
                return;
            }
            foreach (var linkedQuery in _linkedQueries)
            {
                linkedQuery.QueryCompleted -= processQueryCompleted;
            }
        }
    }
}
