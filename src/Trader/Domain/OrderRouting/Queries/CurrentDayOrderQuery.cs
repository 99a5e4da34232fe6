using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Order;

namespace QUAREVIA.Trader.Domain.OrderRouting.Queries
{
    /// <summary>
    /// Represents request for Current Day Orders
    /// </summary>
    [DebuggerDisplay("OrderQuery {QueryGuid}")]
    public sealed class CurrentDayOrderQuery : QueryBase<IOrder>
    {
        /// <summary>
        /// Creates new instance of CurrentDayOrderQuery.
        /// </summary>
        /// <param name="filters">Should be ordered. All the filters are mandatory</param>
        public CurrentDayOrderQuery(IFilter<IOrder> filters)
            : base(createQueryMessage(filters), null)
        {
        }

        /// <summary>
        /// Initializes new instance of <see cref="CurrentDayOrderQuery"/>.
        /// </summary>
        /// <param name="accounts">List of AccountIds or null for ALL</param>
        /// <param name="state">Simple order state</param>
        /// <param name="linkedQueries">List of queries that should be completed before this query will be considered completed. 
        /// Null or empty list indicates that no additional queries are associated with this query.</param>
        public CurrentDayOrderQuery(List<int> accounts, GatewayOrderStatusSimpleFilter state, List<QueryBase<IOrder>> linkedQueries)
            : base(new CurrentDayOrderQueryMessage(accounts, state), linkedQueries)
        {
            // A null or empty account list completes the query at once as successful, so no
            // gateway response is awaited even though the message is still built.
            if(accounts.IsNullOrEmpty())
            {
                SetNoDataRequired();
            }
        }

        /// <summary>
        /// Gets the underlying current day order query message.
        /// </summary>
        public CurrentDayOrderQueryMessage QueryMessage
        {
            [DebuggerStepThrough]
            get { return (CurrentDayOrderQueryMessage)Message; }
        }

        /// <summary>
        /// Runs before the base constructor, so it must stay static and depend only on its
        /// argument.
        /// </summary>
        private static CurrentDayOrderQueryMessage createQueryMessage(IFilter<IOrder> filters)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(filters, "filters");
            var coq = new CurrentDayOrderQueryMessage();
            // Only filters able to shape this message type are applied, in the order GetAllFilters
            // yields them; all others are skipped.
            foreach(var filter in filters.GetAllFilters().OfType<IQueryFilter<CurrentDayOrderQueryMessage>>())
            {
                filter.Apply(coq);
            }
            return coq;
        }
    }
}
