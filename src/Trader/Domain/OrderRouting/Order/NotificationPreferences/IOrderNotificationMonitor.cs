/*
 * Component named OrderNotificationMonitor that begins monitoring for a given gateway order action
 * message.
 */
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order.NotificationPreferences
{
    [ComponentName("OrderNotificationMonitor")]
    public interface IOrderNotificationMonitor
    {
        void StartMonitoring(GatewayOrderActionMessage gatewayOrderActionMessage);
    }
}
