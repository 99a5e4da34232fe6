/*
 * Typed component home for the order manager; its private constructor prevents instances.
 */
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    public sealed class OrderManagerHome : ComponentHome<IOrderManager>
    {
        private OrderManagerHome()
        {
        }
    }
}
