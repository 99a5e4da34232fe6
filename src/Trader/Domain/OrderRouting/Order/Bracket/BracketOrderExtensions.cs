namespace QUAREVIA.Trader.Domain.OrderRouting.Order.Bracket
{
    using System.Linq;
    using QUAREVIA.Trader.Core.ComponentFramework;
    using QUAREVIA.Trader.Core.Utility;
    using QUAREVIA.Trader.DataAccess.Gateway;
    using QUAREVIA.Trader.Domain.OrderRouting.Order;
    using QUAREVIA.Trader.Domain.OrderRouting.Order.Bracket;
    
    /// <summary>
    /// Provides some wrapping routine to get bracket relationship information.
    /// </summary>
    public static class BracketOrderExtensions
    {
        /// <summary>
        /// Determines whether the specified order is first bracket order leg.
        /// </summary>
        /// <param name="order">
        /// The order object.
        /// </param>
        /// <returns>
        /// Is order first bracket order leg
        /// </returns>
        public static bool IsFirstBracketOrderLeg(this IOrder order)
        {
            // The bracket registry is keyed by GuidFromClient. An order counts as a first leg only
            // when at least one second leg is registered under its guid; a null or empty list
            // means it is not.
            return !ComponentHome<IOrderManager>.GetComponent().IBrackets.GetSecondLegs(order.GuidFromClient).IsNullOrEmpty();
        }


        /// <summary>
        /// Determines whether specified order is second leg of the bracket order.
        /// </summary>
        /// <param name="order">
        /// The order.
        /// </param>
        /// <returns>
        /// Is order second bracket order leg
        /// </returns>
        public static bool IsSecondBracketOrderLeg(this IOrder order)
        {
            // An empty guid from GetFirstLegId means no first leg is registered for this order;
            // any other value marks it as a second leg.
            return ComponentHome<IOrderManager>.GetComponent().IBrackets.GetFirstLegId(order.GuidFromClient) != System.Guid.Empty;
        }

        /// <summary>
        /// Determines whether the specified order is target bracket order.
        /// </summary>
        /// <param name="order">
        /// The order.
        /// </param>
        /// <returns>
        /// Is order target bracket order
        /// </returns>
        public static bool IsTargetBracketOrder(this IOrder order)
        {
            // The check uses the order type alone, so any limit order passes, whether or not it
            // belongs to a bracket.
            return order.Type == OrderType.Limit;
        }

        /// <summary>
        /// Determines whether the specified order is stop loss order.
        /// </summary>
        /// <param name="order">
        /// The order.
        /// </param>
        /// <returns>
        /// Is order stop loss bracket order
        /// </returns>
        public static bool IsStopLossBracketOrder(this IOrder order)
        {
            // Both stop and stop-limit orders count as the stop loss side of a bracket.
            return order.Type == OrderType.Stop || 
                   order.Type == OrderType.StopLimit;
        }

        /// <summary>
        /// Obtains the target order of the new order.
        /// </summary>
        /// <param name="order">
        /// The order.
        /// </param>
        /// <returns>
        /// The target order of the new order.
        /// </returns>
        public static IOrder GetTargetOrder(this IOrder order)
        {
            // The chain and its parent must both exist; an order without them yields null instead
            // of throwing.
            if (order.OrderChain != null &&
                order.OrderChain.Parent != null)
            {
                // The search runs over the parent chain's orders, not over this order's own chain.
                return order.OrderChain.Parent.GetAllOrdersList().GetTargetOrder();
            }

            return null;
        }

        /// <summary>
        /// Obtains the stop loss order of the new order.
        /// </summary>
        /// <param name="order">
        /// The order.
        /// </param>
        /// <returns>
        /// The stop loss order of the new order.
        /// </returns>
        public static IOrder GetStopLossOrder(this IOrder order)
        {
            if (order.OrderChain != null &&
                order.OrderChain.Parent != null)
            {
                return order.OrderChain.Parent.GetAllOrdersList().GetStopLossOrder();
            }

            return null;
        }

        /// <summary>
        /// Obtains the target order of the second leg.
        /// </summary>
        /// <param name="secondLeg">
        /// The second leg.
        /// </param>
        /// <returns>
        /// The target order of the second leg.
        /// </returns>
        public static IOrder GetTargetOrder(this System.Collections.Generic.IEnumerable<IOrder> secondLeg)
        {
            // Returns the first limit order in enumeration order and ignores any later ones; null
            // when the sequence is empty or holds none.
            return secondLeg.FirstOrDefault(secondLegOrder => secondLegOrder.IsTargetBracketOrder());
        }

        /// <summary>
        /// Obtains the stop loss order of the second leg.
        /// </summary>
        /// <param name="secondLeg">
        /// The second leg.
        /// </param>
        /// <returns>
        /// The stop loss order of the second leg.
        /// </returns>
        public static IOrder GetStopLossOrder(this System.Collections.Generic.IEnumerable<IOrder> secondLeg)
        {
            // Returns the first stop or stop-limit order in enumeration order; null when the
            // sequence is empty or holds none.
            return secondLeg.FirstOrDefault(secondLegOrder => secondLegOrder.IsStopLossBracketOrder());
        }
    }
}
