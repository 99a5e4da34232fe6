/*
 * Limits how often a callback runs to at most once per maximum interval. TryStart either runs the
 * callback at once on the caller's thread when the interval since the last run has passed, or arms
 * a one-shot timer for the remaining time and sets _started so further calls return until it
 * fires. The timer thread clears _started and posts the callback to Synchronizer.Context, and each
 * run restarts the TimeCounter. Dispose sets _closed, after which neither path runs the callback.
 */
using System;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Core.Utility
{
    public sealed class ThrottleTimer : IThrottleTimer, IDisposable
    {
        /// <summary>
        /// Remaining time below this many milliseconds triggers an immediate call instead of arming
        /// the timer.
        /// </summary>
        private const int TIMER_START_THRESHOLD = 1;
        private const int DEFAULT_TIMER_MIN_INTERVAL = 10;
        private const int DEFAULT_TIMER_MAX_INTERVAL = 100;

        private readonly SendOrPostCallback _callCallbackSafe;
        private readonly Action _callback;
        private readonly Timer _timer;
        private readonly int _timerMaxInterval;
        private readonly int _timerMinInterval;
        private readonly TimeCounter _counter;
        /// <summary>
        /// Not readonly: ThreadSafeBoolean is a mutable struct, and a readonly field would be
        /// changed through a copy.
        /// </summary>
        private ThreadSafeBoolean _closed;
        private ThreadSafeBoolean _started;

        public ThrottleTimer(Action callback)
            : this(callback, DEFAULT_TIMER_MAX_INTERVAL, DEFAULT_TIMER_MIN_INTERVAL)
        {
        }

        public ThrottleTimer(Action callback, int timerMaxInterval)
            : this(callback, timerMaxInterval, DEFAULT_TIMER_MIN_INTERVAL)
        {
        }

        private ThrottleTimer(Action callback, int timerMaxInterval, int timerMinInterval)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            _callback = callback;
            _timerMinInterval = timerMinInterval;
            _timerMaxInterval = timerMaxInterval;
            _counter = new TimeCounter();
            _timer = new Timer(processTimerCallback, null, Timeout.Infinite, Timeout.Infinite);
            // Delegate cached once so each Post does not allocate a new one.
            _callCallbackSafe = callCallbackSafe;
        }

        public void TryStart()
        {
            if (_closed.GetValue() || _started.GetValue())
            {
                return;
            }

            // Before the first run the counter has never been started, so the interval is measured
            // from the counter's origin, is clamped to the maximum, and the first TryStart runs
            // immediately.
            var intervalTimeSpan = _counter.Interval;
            var intervalMs = intervalTimeSpan.TotalMilliseconds;
            if (intervalMs < 0 || intervalMs > _timerMaxInterval)
            {
                intervalMs = _timerMaxInterval;
            }
            // Example with max 100: last run 30 ms ago leaves 70 ms on the timer; 95 ms ago leaves
            // 5, raised to the 10 ms minimum; 100 ms or more leaves 0, below the threshold, so the
            // callback runs now.
            var intervalRemaining = _timerMaxInterval - intervalMs;

            if (intervalRemaining < TIMER_START_THRESHOLD)
            {
                callCallbackSafe(null);
                return;
            }

            _started.SetValue(true);
            _timer.Change((int) Math.Max(intervalRemaining, _timerMinInterval), Timeout.Infinite);
        }

        public void Dispose()
        {
            if (_closed.SetValue(true))
            {
                _timer.Dispose();
            }
        }

        private void processTimerCallback(object sender)
        {
            // SetValue(false) succeeds only for the call that clears the flag, so one firing posts
            // one callback.
            if (!_closed.GetValue() && _started.SetValue(false))
            {
                Synchronizer.Context.Post(_callCallbackSafe, null);
            }
        }

        /// <summary>
        /// Checks _closed again because a posted call may run after Dispose.
        /// </summary>
        private void callCallbackSafe(object state)
        {
            if (!_closed.GetValue())
            {
                _counter.Start();
                _callback();
            }
        }
    }
}
