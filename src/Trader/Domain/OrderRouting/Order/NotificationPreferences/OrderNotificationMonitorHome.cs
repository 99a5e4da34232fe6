/*
 * Typed component home for the order notification monitor; its private constructor prevents
 * instances.
 */
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order.NotificationPreferences
{
    public sealed class OrderNotificationMonitorHome : ComponentHome<IOrderNotificationMonitor>
    {
        private OrderNotificationMonitorHome()
        {
        }
    }
}
