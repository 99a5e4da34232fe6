/*
 * Latches a flag once any checked order is a working order; later checks never reset it.
 */
using QUAREVIA.Trader.Domain.OrderRouting.Order;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    // Data record to track status change 
    internal class OrderStatusChangeTracker
    {
        public void CheckOrderStatus(IOrderInternal sourceOrder)
        {
            if (sourceOrder.IsWorkingOrder())
                AreWorkingOrdersAffected = true;
        }
        public bool AreWorkingOrdersAffected { get; private set; }
    }
}
