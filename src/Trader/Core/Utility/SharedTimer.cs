/*
 * Runs many keyed timeouts on one System.Threading.Timer. AddCallback records an absolute UTC
 * deadline per key and arms the timer once for the nearest deadline; when it fires, every expired
 * entry is removed and its callback posted to the shared SynchronizationContext, then the timer is
 * re-armed for the next deadline. All dictionary access and timer re-arming happen under a lock on
 * _timeouts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace QUAREVIA.Trader.Core.Utility
{
    public sealed class SharedTimer<TKey> : ISharedTimer<TKey>
        where TKey : IEquatable<TKey>
    {
        /// <summary>
        /// One scheduled callback with its state and UTC deadline.
        /// </summary>
        private sealed class CallbackInfo
        {
            private readonly SendOrPostCallback _callback;
            private readonly object _callbackState;
            private readonly DateTime _eventTime;

            public CallbackInfo(SendOrPostCallback callback, object callbackState, DateTime eventTime)
            {
                _callback = callback;
                _callbackState = callbackState;
                _eventTime = eventTime;
            }

            public bool IsElapsed()
            {
                return _eventTime < DateTime.UtcNow;
            }

            public int EventDelay()
            {
                // Milliseconds until the deadline, negative once it has passed; the cast truncates
                // the fraction.
                return (int)_eventTime.Subtract(DateTime.UtcNow).TotalMilliseconds;
            }

            public void PostCallback(SynchronizationContext synchronizationContext)
            {
                synchronizationContext.Post(_callback, _callbackState);
            }
        }

        /// <summary>
        /// Lower bound in milliseconds for re-arming, so overdue or imminent deadlines do not
        /// produce zero or negative due times.
        /// </summary>
        private const int MIN_TIMER_THRESHOLD = 100;

        private readonly SynchronizationContext _synchronizationContext;
        private readonly Timer _timer;
        private readonly IDictionary<TKey, CallbackInfo> _timeouts = new Dictionary<TKey, CallbackInfo>();

        public SharedTimer(SynchronizationContext synchronizationContext)
        {
            _synchronizationContext = synchronizationContext;
            _timer = new Timer(processTimerCallback);
        }

        public void AddCallback(TKey callbackId, SendOrPostCallback callback, object callbackState, TimeSpan timeout)
        {
            var eventTime = DateTime.UtcNow.Add(timeout);
            lock (_timeouts)
            {
                // Dictionary.Add throws on a duplicate key, so a key must be removed before it can
                // be rescheduled.
                _timeouts.Add(callbackId, new CallbackInfo(callback, callbackState, eventTime));
                restartTimer();
            }
        }

        /// <summary>
        /// The timer is not re-armed here; if it fires with nothing due it only re-arms for what
        /// remains.
        /// </summary>
        public void Remove(TKey callbackId)
        {
            lock (_timeouts)
            {
                _timeouts.Remove(callbackId);
            }
        }

        public void Clear()
        {
            lock (_timeouts)
            {
                _timeouts.Clear();
            }
        }

        private void processTimerCallback(object state)
        {
            lock (_timeouts)
            {
                // ToList takes a copy of the expired pairs because removing from the dictionary
                // while enumerating it would throw.
                foreach (var pair in _timeouts.Where(pair => pair.Value.IsElapsed()).ToList())
                {
                    _timeouts.Remove(pair.Key);
                    pair.Value.PostCallback(_synchronizationContext);
                }
                restartTimer();
            }
        }

        /// <summary>
        /// Caller must hold the lock. With no entries the one-shot timer is left unarmed. Example:
        /// deadlines 250 ms and 40 ms away give a 40 ms minimum, clamped to 100 ms; an overdue
        /// entry at -5 ms also gives 100 ms.
        /// </summary>
        private void restartTimer()
        {
            if (_timeouts.Count == 0)
            {
                return;
            }
            var delay = _timeouts.Min(pair => pair.Value.EventDelay());
            _timer.Change(Math.Max(MIN_TIMER_THRESHOLD, delay), Timeout.Infinite);
        }
    }
}
