/*
 * Filters orders by gateway order state in two places: Matches checks a loaded order through
 * OrderStateUtilities.OrderMatchesFilter, and Apply sets the state on a current-day order query
 * message. The message takes only a two-valued final or not-final state, so several detailed
 * states collapse into one request value.
 */
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using GatewayOrderState = QUAREVIA.Trader.DataAccess.Gateway.GatewayOrderState;
using QUAREVIA.Trader.Domain.OrderRouting.Queries;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    public sealed class GatewayCurrentDayOrderStateFilter : OrderFilterBase<GatewayOrderState>, IQueryFilter<CurrentDayOrderQueryMessage>
    {
        public GatewayCurrentDayOrderStateFilter(GatewayOrderState gatewayState)
            : base(gatewayState)
        { }

        public override bool Matches(IOrder orderBiz)
        {
            return OrderStateUtilities.OrderMatchesFilter(FilterValue, orderBiz);
        }

        public void Apply(CurrentDayOrderQueryMessage query)
        {            
            query.State = convertOrderFilterToGWFormat(FilterValue);
        }        

        private static GatewayOrderStatusSimpleFilter convertOrderFilterToGWFormat(GatewayOrderState gatewayOrderState)
        {
            // Final, Filled, Exception and Cancelled all map to the final request value. NotFinal,
            // Parked and every other state map to not final. For example, Parked yields NotFinal.
            switch (gatewayOrderState)
            {
                case GatewayOrderState.Final:
                case GatewayOrderState.Filled:
                case GatewayOrderState.Exception:
                case GatewayOrderState.Cancelled:
                    return GatewayOrderStatusSimpleFilter.Final;

                case GatewayOrderState.NotFinal:
                case GatewayOrderState.Parked:
                    return GatewayOrderStatusSimpleFilter.NotFinal;

                default:
                    return GatewayOrderStatusSimpleFilter.NotFinal;
            }
        }
    }    
}
