/*
 * Schedules reconnection attempts for one channel with randomized, growing delays. Once enough
 * attempts have passed, it asks the subclass for the next address and passes it to the callback.
 * StartChannelTracking and each timer tick that does not switch address increment the attempt
 * count and rearm a one-shot timer; StopChannelTracking resets the count and disarms the timer.
 * Marking the network unavailable counts one attempt and then pauses the timer, keeping its last
 * delay so resuming can rearm it. Subclasses supply only the address choice and whether
 * reconnection is still allowed.
 */
using System;
using System.Diagnostics;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Config;
using QUAREVIA.Trader.Core.Logger;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster.FailoverStrategy
{
    internal abstract class BaseFailoverStrategy : IFailoverStrategy
    {
        #region Internal infrastructure

        /// <summary>
        /// One-shot timer that can be paused; it remembers the last delay requested so that
        /// unpausing can rearm with it.
        /// </summary>
        private sealed class TimerWithPause : IDisposable
        {
            private readonly Timer _timer;
            private int _lastDueTime;
            private bool _paused;

            public TimerWithPause(TimerCallback callback)
            {
                // Created disarmed, and every Change call uses an infinite period, so each arming
                // fires at most once.
                _timer = new Timer(callback, this, Timeout.Infinite, Timeout.Infinite);
            }

            public bool Paused
            {
                [DebuggerStepThrough]
                get { return _paused; }
                set
                {
                    _paused = value;
                    // Unpausing restarts the full remembered delay, not the time that was left;
                    // before any Change call that delay is 0, so the timer fires at once.
                    _timer.Change(_paused ? Timeout.Infinite : _lastDueTime, Timeout.Infinite);
                }
            }

            public string State { [DebuggerStepThrough] get { return _paused ? "timer paused" : "timer launched"; } }

            #region IDisposable Members

            public void Dispose()
            {
                _timer.Dispose();
            }

            #endregion

            public void Change(int dueTime)
            {
                // The delay is remembered even while paused, so the next unpause uses the latest
                // value, and an Infinite value keeps it disarmed.
                _lastDueTime = dueTime;
                if (!_paused)
                    _timer.Change(_lastDueTime, Timeout.Infinite);
            }
        }

        #endregion

        /// <summary>
        /// Random is not thread-safe; it is only used from getTimeoutValue, which is only called
        /// inside the _syncRoot lock.
        /// </summary>
        private readonly Random _random = new Random();
        private readonly object _syncRoot = new object();

        private readonly TimerWithPause _scheduler;
        private readonly int _addressListCount;
        private readonly int _attemptsToOneChannel;
        private readonly Action<NextAddressEventArgs> _callback;
        private readonly string _channelName;
        /// <summary>
        /// Attempts since tracking last started; reset only by StopChannelTracking, so an address
        /// switch alone does not reset it.
        /// </summary>
        private int _failoverAttempt;
        /// <summary>
        /// Volatile because timerCallback and prolongChannelTracking read it on timer threads
        /// without taking the lock.
        /// </summary>
        private volatile bool _disposed;
        private readonly bool _requiresReconfiguration;

        protected BaseFailoverStrategy(int addressListCount, string channelName, bool requiresReconfiguration, Action<NextAddressEventArgs> callback)
        {
            _scheduler = new TimerWithPause(timerCallback);
            _addressListCount = addressListCount;
            // Number of attempts on the current address before the timer asks for a new one; it
            // also sets where the delay bands begin.
            _attemptsToOneChannel = QUAREVIA.Trader.Core.Config.Configuration.FailoverToCurrentChannelAttempts;
            _callback = callback;
            _channelName = channelName;
            _requiresReconfiguration = requiresReconfiguration;
        }

        protected int AddressListCount { get { return _addressListCount; } }

        protected abstract int GetNextAddressIndex();

        protected abstract bool GetAllowReconnection();

        #region implement IFailoverStrategy

        int IFailoverStrategy.GetNextAddressIndex()
        {
            checkDisposed();
            return GetNextAddressIndex();
        }

        bool IFailoverStrategy.AllowReconnection
        {
            // Unlike the other members, this getter does not check disposal.
            get { return GetAllowReconnection(); }
        }

        bool IFailoverStrategy.NetworkAvailable
        {
            [DebuggerStepThrough]
            get { return !_scheduler.Paused; }
            set
            {
                checkDisposed();
                lock (_syncRoot)
                {
                    // Going offline counts an attempt first; prolongChannelTracking returns early
                    // when already paused, so repeated false values add nothing.
                    if (!value) 
                        prolongChannelTracking();
                    _scheduler.Paused = !value;
                }
                // Logged outside the lock, so the reported state may already have been changed by
                // another thread.
                reportFailoverEvent(_scheduler.State);
            }
        }

        void IFailoverStrategy.StartChannelTracking()
        {
            checkDisposed();
            prolongChannelTracking();
        }

        void IFailoverStrategy.StopChannelTracking()
        {
            checkDisposed();
            lock (_syncRoot)
            {
                // Resetting the count here makes the next tracking start again in the shortest
                // delay band.
                _failoverAttempt = 0;
                _scheduler.Change(Timeout.Infinite);
            }
            reportFailoverEvent("StopChannelTracking");
        }

        void IFailoverStrategy.ReportFailoverEvent(string eventName)
        {
            checkDisposed();
            reportFailoverEvent(eventName);
        }

        bool IFailoverStrategy.RequiresConfiguration { [DebuggerStepThrough] get { return _requiresReconfiguration; } }

        #endregion

        #region Private helpers

        /// <summary>
        /// Trace with 3 attempts per channel: start makes the count 1, then ticks make it 2, 3 and
        /// 4. At the next tick 4 &gt; 3, so the callback gets the next address and the timer is not
        /// rearmed.
        /// </summary>
        private void timerCallback(object state)
        {
            if (_disposed)
                return;

            reportFailoverEvent("timerCallback");
            lock (_syncRoot)
            {
                // The callback runs while _syncRoot is held, so calls from other threads into this
                // strategy wait until it returns; same-thread calls re-enter because Monitor locks
                // are reentrant.
                if (_failoverAttempt > _attemptsToOneChannel)
                {
                    _callback(new NextAddressEventArgs(GetNextAddressIndex(), GetAllowReconnection()));
                    return;
                }
            }

            prolongChannelTracking();
        }

        private void prolongChannelTracking()
        {
            // Unlocked early exit; disposal is checked again under the lock because Dispose may
            // run between the two checks.
            if (_disposed || _scheduler.Paused)
                return;

            reportFailoverEvent("prolongChannelTracking");

            lock (_syncRoot)
            {
                if (_disposed)
                    return;
                _failoverAttempt++;
                // The delay band is chosen from the count just incremented.
                _scheduler.Change(getTimeoutValue());
            }
        }

        private void reportFailoverEvent(string eventName)
        {
            var log = ComponentHome<ILogger>.GetComponent();
            if (log.IsDebugEnabled)
            {
                log.Debug(string.Format("Channels [{0}].{1} () called. Failover attempt = {2}", _channelName, eventName, _failoverAttempt));
            }
        }

        /// <summary>
        /// Delays in milliseconds, with 3 attempts per channel: counts 1 to 3 give 1 to 20000,
        /// counts 4 to 6 give 20001 to 60000, and higher counts give 60001 to 120000.
        /// </summary>
        private int getTimeoutValue()
        {
            if (_failoverAttempt <= _attemptsToOneChannel)
            {
                return 1 + _random.Next(20000);
            }
            else if (_failoverAttempt <= _attemptsToOneChannel * 2)
            {
                return 20001 + _random.Next(40000);
            }
            else
            {
                return 60001 + _random.Next(60000);
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            dispose(true);
            GC.SuppressFinalize(this);
        }

        private void checkDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().Name);
        }

        private void dispose(bool disposing)
        {
            if (_disposed) return;
            // The flag is set before the timer is disposed, so a tick already queued sees it and
            // returns.
            _disposed = true;
            if (disposing)
            {
                lock (_syncRoot)
                    _scheduler.Dispose();
            }
        }

        #endregion
    }
}
