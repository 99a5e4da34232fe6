/*
 * Counts down from the trader's last action with a one-shot timer, so that a warning fires one
 * minute before the gateway's inactivity timeout and the timeout event fires at its end. Gateway
 * state changes start the countdown on Connected and stop it on NotConnected or Closed, and
 * ContinueMonitoring restarts it from now. The timer callback, the state handler and
 * ContinueMonitoring share _monitoring, _notified and LastActionTime under _syncRoot, while the
 * events are posted after the lock is released.
 */
using System;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;
using Unity;

namespace QUAREVIA.Trader.DataAccess.SessionManager
{
    /// <summary>
    /// Watches the trader's inactivity while the gateway session is logged on, with the inactivity timeout
    /// (minutes) the gateway gave at logon; none when it gave 0. A minute before the timeout it raises
    /// NotificationTimeoutElapsed: the trader who calls ContinueMonitoring is active again; otherwise
    /// InactivityTimeoutElapsed follows. The events are raised on the Synchronizer context.
    /// </summary>
    internal sealed class InactivityMonitorImpl : IInactivityMonitor
    {
        private static readonly TimeSpan NOTIFICATION_ADVANCE = TimeSpan.FromMinutes(1);

        private readonly IGatewaySession _gatewaySession;
        private readonly Timer _timer;
        private readonly object _syncRoot = new object();
        private bool _monitoring;
        /// <summary>
        /// Set once the warning has fired for the current countdown; ContinueMonitoring clears it.
        /// </summary>
        private bool _notified;

        public event Action NotificationTimeoutElapsed;
        public event Action InactivityTimeoutElapsed;

        [InjectionConstructor]
        public InactivityMonitorImpl([Dependency("GatewaySession")] IGatewaySession gatewaySession)
        {
            _gatewaySession = gatewaySession;
            _timer = new Timer(processTimerElapsed);
            _gatewaySession.StateChanged += processGatewaySessionStateChanged;
        }

        public DateTime LastActionTime { get; private set; }

        public TimeSpan InactivityTimeoutPeriod
        {
            get { return TimeSpan.FromMinutes(_gatewaySession.InactivityTimeout); }
        }

        public void ContinueMonitoring()
        {
            lock (_syncRoot)
            {
                LastActionTime = DateTime.Now;
                _notified = false;
                _monitoring = InactivityTimeoutPeriod > TimeSpan.Zero;
                if (!_monitoring)
                {
                    _timer.Change(Timeout.Infinite, Timeout.Infinite);
                    return;
                }
                TimeSpan period = InactivityTimeoutPeriod;
                // Example: a 30-minute timeout first fires after 29 minutes, and a timeout of one
                // minute or less fires after the whole period, so the callback finds no time left
                // and goes straight to the timeout. The -1 ms period keeps the timer one-shot.
                _timer.Change(period > NOTIFICATION_ADVANCE ? period - NOTIFICATION_ADVANCE : period, TimeSpan.FromMilliseconds(-1));
            }
        }

        private void processGatewaySessionStateChanged(object sender, StateChangedEventArgs e)
        {
            lock (_syncRoot)
            {
                // The !_monitoring check keeps a repeated Connected report from resetting a
                // countdown that is already running.
                if (e.State == LogicalSessionStates.Connected && !_monitoring)
                {
                    ContinueMonitoring();
                }
                else if (e.State == LogicalSessionStates.NotConnected || e.State == LogicalSessionStates.Closed)
                {
                    _monitoring = false;
                    _timer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
        }

        private void processTimerElapsed(object state)
        {
            Action handler;
            lock (_syncRoot)
            {
                // Drops a callback that fired after monitoring stopped, or while the framework is
                // not working; nothing re-arms the timer then.
                if (!_monitoring || !ComponentHome<IFrameworkLifecycle>.GetComponent().IsWorking)
                {
                    return;
                }

                // Time left until the real timeout, measured from the last action and not from the
                // moment the timer fired.
                TimeSpan left = LastActionTime + InactivityTimeoutPeriod - DateTime.Now;
                // On the first expiry the warning is posted and the timer is re-armed for the
                // remaining time; a second expiry, or a first one with no time left, ends
                // monitoring and posts the timeout.
                if (!_notified && left > TimeSpan.Zero)
                {
                    _notified = true;
                    _timer.Change(left, TimeSpan.FromMilliseconds(-1));
                    handler = NotificationTimeoutElapsed;
                }
                else
                {
                    _monitoring = false;
                    handler = InactivityTimeoutElapsed;
                }
            }

            if (handler != null)
            {
                // The handler is invoked on the Synchronizer context, outside _syncRoot.
                Synchronizer.Context.Post(_ => handler(), null);
            }
        }
    }
}
