/*
 * Notification monitor that does nothing: StartMonitoring ignores its message, and the debugger
 * steps over it.
 */
using System.Diagnostics;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order.NotificationPreferences
{
    [DebuggerStepThrough]
    sealed class OrderNotificationMonitorStub : IOrderNotificationMonitor
    {
        public void StartMonitoring(GatewayOrderActionMessage gatewayOrderActionMessage)
        {
        }
    }
}
