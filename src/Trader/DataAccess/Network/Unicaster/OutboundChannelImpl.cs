/*
 * Keeps one Unicaster channel connected to one of its configured targets, with an external
 * failover strategy choosing the target. SetFailoverStrategy makes the first connect, which opens
 * a NETS session on a subsystem shared through SubsystemsCache and subscribes to connection
 * information; the replies set the Connected status and the quality. Closed sessions, forced
 * failovers and strategy callbacks all end in applyNextAddress, which connects at once, waits on a
 * one-shot timer, or stops. Apart from the constructor, fields change only under SyncRoot, and
 * status and quality events are raised while it is held.
 */
using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Threading;
using QUAREVIA.DotNets;
using QUAREVIA.DotNets.Payload;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration;
using QUAREVIA.Trader.DataAccess.Network.Unicaster.FailoverStrategy;
using QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster
{
    /// <summary>
    /// Client channel to the addresses configured for a Unicaster channel. It starts connecting when it gets its
    /// failover strategy and learns that it is connected from the connection information NETS sends it. When a
    /// connection fails it moves to the address the strategy gives: at once to an address further down the list,
    /// after a pause when the strategy goes back to an address already tried; it gives up when the strategy
    /// allows no more reconnection.
    /// </summary>
    internal sealed class OutboundChannelImpl : ClientChannelBase, IOutboundChannelInternal
    {
        /// <summary>
        /// Milliseconds the one-shot timer waits before going back to an address at or before the
        /// current one.
        /// </summary>
        private const int RECONNECT_PAUSE = 1000;
        /// <summary>
        /// A connection whose last received time lags UtcNow by more than this is rated Slow, not
        /// Normal.
        /// </summary>
        private static readonly TimeSpan SLOW_CONNECTION_SILENCE = TimeSpan.FromSeconds(10);

        private readonly UnicasterChannels _channel;
        private readonly SubsystemsCache _subsystemsCache;
        private readonly INetworkAvailabilityChangeMediator _networkAvailabilityChangeMediator;
        private readonly ILogger _logger;
        /// <summary>
        /// Created unarmed; armed only by applyNextAddress, and disarmed by connect, stopping,
        /// giving up and disposal.
        /// </summary>
        private readonly Timer _reconnectTimer;
        private ChannelConfiguration _configuration;
        private NetsSubsystem _subsystem;
        /// <summary>
        /// The source the subsystem was taken with, so releaseSubsystem frees the right cache key
        /// even after SetConfiguration has replaced _configuration.
        /// </summary>
        private SourceConfiguration _subsystemConfiguration;
        private NetsSession _session;
        private IFailoverStrategyFactory _failoverStrategyFactory;
        private IFailoverStrategy _failoverStrategy;
        /// <summary>
        /// Index into _configuration.Targets of the target tried last; events and log lines report
        /// it, and applyNextAddress compares the strategy's choice with it.
        /// </summary>
        private int _addressIndex;
        private int _pendingAddressIndex;
        /// <summary>
        /// Set by the first SetFailoverStrategy, cleared by stopping, disposal, or a strategy that
        /// gives up for good. While false, only SetFailoverStrategy starts a connection.
        /// </summary>
        private bool _active;
        private ConnectionStatus _status = ConnectionStatus.Uninitialized;
        private ConnectionQuality _quality = ConnectionQuality.None;

        // Mono closes the netlink socket of NetworkChange when its last handler goes, then closes the same
        // descriptor again when it finalizes the socket, by then maybe another socket's. One handler stays
        // for the life of the process, so that a channel's handler is never the last.
        static OutboundChannelImpl()
        {
            NetworkChange.NetworkAvailabilityChanged += (sender, e) => { };
        }

        public OutboundChannelImpl(UnicasterChannels channel, ChannelConfiguration configuration, SubsystemsCache subsystemsCache,
            INetworkAvailabilityChangeMediator networkAvailabilityChangeMediator, ILogger logger)
        {
            _channel = channel;
            _configuration = configuration;
            _subsystemsCache = subsystemsCache;
            _networkAvailabilityChangeMediator = networkAvailabilityChangeMediator;
            _logger = logger;
            _reconnectTimer = new Timer(reconnectTimerCallback);
            _networkAvailabilityChangeMediator.NetworkAvailabilityChanged += onNetworkAvailabilityChanged;
        }

        public event Action<ChannelFailoverEventArgs> ChannelFailover;

        public event Action<ConnectionQualityEstimatedEventArgs> ConnectionQualityEstimated;

        public bool IsConnectedAndHasValidSession
        {
            [DebuggerStepThrough]
            get { return _status == ConnectionStatus.Connected && HasValidSession; }
        }

        public void SetFailoverStrategy(IFailoverStrategyFactory failoverStrategyFactory)
        {
            lock (SyncRoot)
            {
                _failoverStrategyFactory = failoverStrategyFactory;
                // Disposes any previous strategy; the new one must exist before connect, which
                // starts its tracking.
                createFailoverStrategy();
                if (!_active)
                {
                    _active = true;
                    if (_session == null)
                    {
                        // First activation with no session: connect starts tracking itself. A
                        // later call while connected only swaps the strategy.
                        connect(0);
                        return;
                    }
                }
                // Reached when the strategy is replaced on an active channel, or when a stopped
                // channel still holds a session; a connection not yet Connected needs the new
                // strategy to track it.
                if (_status != ConnectionStatus.Connected)
                {
                    _failoverStrategy.StartChannelTracking();
                }
            }
        }

        public void SetConfiguration(ChannelConfiguration configuration)
        {
            lock (SyncRoot)
            {
                _configuration = configuration;
                // Reset first because setStatus, changeQuality and describeTarget index the new
                // list with it, and an old index could lie past the end of a shorter list.
                _addressIndex = 0;
                if (_failoverStrategyFactory == null)
                {
                    return;
                }

                closeSession();
                // Released so that connect takes a subsystem for the new Source instead of reusing
                // the old one.
                releaseSubsystem();
                createFailoverStrategy();
                if (_active)
                {
                    // A stopped or given-up channel stays idle; one in RequiresReconfiguration is
                    // still active and reconnects here from the first target.
                    connect(0);
                }
            }
        }

        public void ForceChannelFailover(bool emulateConnectionTimeout)
        {
            lock (SyncRoot)
            {
                if (!_active)
                {
                    return;
                }

                closeSession();
                setStatus(ConnectionStatus.Disconnected);
                if (emulateConnectionTimeout)
                {
                    // Emulating a timeout reopens the same address at once; otherwise the strategy
                    // chooses, as after a closed session.
                    connect(_addressIndex);
                }
                else
                {
                    moveToNextAddress();
                }
            }
        }

        public void StopReconnectingChannel()
        {
            lock (SyncRoot)
            {
                _active = false;
                // An open session is left open; only reconnecting stops, because closures and
                // pending callbacks check _active.
                _reconnectTimer.Change(Timeout.Infinite, Timeout.Infinite);
                if (_failoverStrategy != null)
                {
                    _failoverStrategy.StopChannelTracking();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _networkAvailabilityChangeMediator.NetworkAvailabilityChanged -= onNetworkAvailabilityChanged;
                lock (SyncRoot)
                {
                    _active = false;
                    _reconnectTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    closeSession();
                    releaseSubsystem();
                    if (_failoverStrategy != null)
                    {
                        _failoverStrategy.Dispose();
                        // Cleared so that late availability changes return early and queued
                        // strategy callbacks fail the identity check.
                        _failoverStrategy = null;
                    }
                    // Reset directly, not through setStatus and changeQuality, so disposal raises
                    // no events.
                    _status = ConnectionStatus.Uninitialized;
                    _quality = ConnectionQuality.None;
                }
            }
            base.Dispose(disposing);
        }

        protected override void OnNetsSessionClosed(NetsError? netsError)
        {
            lock (SyncRoot)
            {
                _logger.Warn(string.Format("Unicaster channel {0}: the connection to {1} closed ({2}).",
                    _channel, describeTarget(), netsError.HasValue ? netsError.Value.ToString() : "no error"));
                closeSession();
                changeQuality(ConnectionQuality.Unavailable);
                setStatus(ConnectionStatus.Disconnected);
                if (_active)
                {
                    moveToNextAddress();
                }
            }
        }

        protected override void OnConnectionInformationReceived(ConnInfoMessagePayload connInfoMessagePayload)
        {
            lock (SyncRoot)
            {
                // Only the first connected report after any other status marks the channel
                // Connected and stops tracking, so the strategy does not move on from a working
                // target.
                if (connInfoMessagePayload.IsConnected && _status != ConnectionStatus.Connected)
                {
                    if (_failoverStrategy != null)
                    {
                        _failoverStrategy.StopChannelTracking();
                    }
                    _logger.Info(string.Format("Unicaster channel {0}: connected to {1}.", _channel, describeTarget()));
                    setStatus(ConnectionStatus.Connected);
                }

                if (!connInfoMessagePayload.IsConnected)
                {
                    changeQuality(ConnectionQuality.Unavailable);
                }
                else if (DateTime.UtcNow - connInfoMessagePayload.LastReceivedTime > SLOW_CONNECTION_SILENCE)
                {
                    // LastReceivedTime is compared with UtcNow, so it is taken as UTC: 15 s of
                    // silence gives Slow, while exactly 10 s falls through to Normal.
                    changeQuality(ConnectionQuality.Slow);
                }
                else
                {
                    changeQuality(ConnectionQuality.Normal);
                }
            }
        }

        private void connect(int addressIndex)
        {
            // Callers hold SyncRoot and a strategy. An earlier session and any timed reconnect are
            // cancelled before the new index is recorded.
            closeSession();
            _reconnectTimer.Change(Timeout.Infinite, Timeout.Infinite);
            _addressIndex = addressIndex;
            TargetConfiguration target = _configuration.Targets[addressIndex];
            try
            {
                if (_subsystem == null)
                {
                    _subsystemConfiguration = _configuration.Source;
                    _subsystem = _subsystemsCache.CreateSubsystem(_subsystemConfiguration, _logger);
                }
                _session = _subsystem.CreateClientSession(target.HostName, target.Port, (uint)target.Subsystem, 0, target.Properties, this);
                SetSession(_session);
                // The subscription produces the OnConnectionInformationReceived calls that mark
                // the channel Connected.
                Send(NetsMessageCreator.CreateGetConnInfoMessage(NetsMessageCreator.ConnInfoMode.Subscribe));
            }
            catch (Exception ex)
            {
                // the failover strategy moves the channel on when no connection comes
                _logger.Error(string.Format("Unicaster channel {0}: unable to connect to {1}.", _channel, describeTarget()), ex);
            }
            _failoverStrategy.StartChannelTracking();
        }

        private void moveToNextAddress()
        {
            applyNextAddress(new NextAddressEventArgs(_failoverStrategy.GetNextAddressIndex(), _failoverStrategy.AllowReconnection));
        }

        private void applyNextAddress(NextAddressEventArgs nextAddress)
        {
            // With three targets and _addressIndex 1: no reconnection allowed stops everything;
            // index 2 connects at once; index 0 or 1 closes the session and reconnects after
            // RECONNECT_PAUSE.
            if (!nextAddress.AllowReconnection)
            {
                _failoverStrategy.StopChannelTracking();
                _reconnectTimer.Change(Timeout.Infinite, Timeout.Infinite);
                closeSession();
                // a channel that needs a new configuration connects when it gets one
                _active = _failoverStrategy.RequiresConfiguration;
                setStatus(_active ? ConnectionStatus.RequiresReconfiguration : ConnectionStatus.ForcedClosed);
            }
            else if (nextAddress.AddressIndex > _addressIndex)
            {
                connect(nextAddress.AddressIndex);
            }
            else
            {
                closeSession();
                _pendingAddressIndex = nextAddress.AddressIndex;
                // reconnectTimerCallback connects only if no session exists by then, so a connect
                // in between cancels it.
                _reconnectTimer.Change(RECONNECT_PAUSE, Timeout.Infinite);
            }
        }

        private void createFailoverStrategy()
        {
            if (_failoverStrategy != null)
            {
                _failoverStrategy.Dispose();
            }

            // Declared before the factory call so the callback lambda captures it and hands this
            // very instance to onStrategyNextAddress for its identity check.
            IFailoverStrategy strategy = null;
            // Callbacks are queued to the thread pool, so they run away from the raising thread
            // and then take SyncRoot.
            strategy = _failoverStrategyFactory.CreateFailoverStrategy(_configuration.Targets.Count, _channel.ToString(),
                nextAddress => ThreadPool.QueueUserWorkItem(state => onStrategyNextAddress(strategy, nextAddress)));
            _failoverStrategy = strategy;
        }

        private void onStrategyNextAddress(IFailoverStrategy strategy, NextAddressEventArgs nextAddress)
        {
            lock (SyncRoot)
            {
                // Ignores callbacks of a replaced or disposed strategy and any that arrive after
                // the channel stopped.
                if (_active && ReferenceEquals(strategy, _failoverStrategy))
                {
                    applyNextAddress(nextAddress);
                }
            }
        }

        private void reconnectTimerCallback(object state)
        {
            lock (SyncRoot)
            {
                // Runs on a timer thread; skipped if the channel stopped or a session was opened
                // meanwhile.
                if (_active && _session == null)
                {
                    connect(_pendingAddressIndex);
                }
            }
        }

        private void onNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            lock (SyncRoot)
            {
                if (_failoverStrategy == null)
                {
                    return;
                }

                _failoverStrategy.NetworkAvailable = e.IsAvailable;
                if (!e.IsAvailable)
                {
                    // Only loss becomes a status; regained availability is passed to the strategy
                    // alone.
                    setStatus(ConnectionStatus.NetworkUnavailable);
                }
            }
        }

        private void closeSession()
        {
            // The fields are cleared before Close so the channel no longer refers to the closing
            // session; SetSession(null) runs even when there is none.
            NetsSession session = _session;
            _session = null;
            SetSession(null);
            if (session != null)
            {
                session.Close();
            }
        }

        private void releaseSubsystem()
        {
            if (_subsystem != null)
            {
                _subsystem = null;
                _subsystemsCache.FreeSubsystem(_subsystemConfiguration);
            }
        }

        private void setStatus(ConnectionStatus status)
        {
            if (_status == status)
            {
                return;
            }

            _status = status;
            // Copied to a local so an unsubscribe between check and call cannot null it; handlers
            // run on this thread under SyncRoot.
            Action<ChannelFailoverEventArgs> handler = ChannelFailover;
            if (handler != null)
            {
                TargetConfiguration target = _configuration.Targets[_addressIndex];
                handler(new ChannelFailoverEventArgs(_channel, status, target.HostName, target.Port));
            }
        }

        private void changeQuality(ConnectionQuality quality)
        {
            if (_quality == quality)
            {
                return;
            }

            _quality = quality;
            Action<ConnectionQualityEstimatedEventArgs> handler = ConnectionQualityEstimated;
            if (handler != null)
            {
                // Names the host at _addressIndex: the target that closed in OnNetsSessionClosed,
                // the connected one in connection reports.
                handler(new ConnectionQualityEstimatedEventArgs(_channel, quality, _configuration.Targets[_addressIndex].HostName));
            }
        }

        private string describeTarget()
        {
            TargetConfiguration target = _configuration.Targets[_addressIndex];
            return target.HostName + ":" + target.Port;
        }
    }
}
