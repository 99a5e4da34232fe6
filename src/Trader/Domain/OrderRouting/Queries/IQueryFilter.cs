/*
 * Applies filter settings to a query message whose type must derive from C2SQueryMessage.
 */
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.Domain.OrderRouting.Queries
{
    internal interface IQueryFilter<T>
        where T: C2SQueryMessage
    {
        void Apply(T query);
    }
}
