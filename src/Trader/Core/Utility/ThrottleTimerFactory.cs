/*
 * Creates ThrottleTimer instances for IThrottleTimerFactory; without an interval the maximum is
 * the 100 ms default, and the minimum is always the 10 ms default.
 */
using System;

namespace QUAREVIA.Trader.Core.Utility
{
    internal sealed class ThrottleTimerFactoryImpl : IThrottleTimerFactory
    {
        #region IThrottleTimerFactory Members

        public IThrottleTimer GetThrottleTimer(Action action)
        {
            return new ThrottleTimer(action);
        }

        public IThrottleTimer GetThrottleTimer(Action action, int timerMaxInterval)
        {
            return new ThrottleTimer(action, timerMaxInterval);
        }

        #endregion
    }
}
