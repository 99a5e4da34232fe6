/*
 * Produces throttle timers for a given action; the second overload also takes a maximum interval
 * value.
 */
namespace QUAREVIA.Trader.Core.Utility
{
	using System;

	[ComponentFramework.ComponentName("ThrottleTimerFactory")]
	public interface IThrottleTimerFactory
	{
		IThrottleTimer GetThrottleTimer(Action action);

		IThrottleTimer GetThrottleTimer(Action action, int timerMaxInterval);
	}
}
