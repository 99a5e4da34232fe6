/*
 * Subclasses supply the channel name, payload types, subsystem and login module, and the base
 * class runs the state machine from three inputs: public Connect and Disconnect calls, channel
 * failover events posted to the Synchronizer context, and login module callbacks through
 * ILoginModuleOwner. All three take _syncRoot before they touch _state, _logonStarted or the
 * channel. Every state change goes through setState, which logs it and raises StateChanged while
 * the lock is held. Quality estimates bypass the lock and are forwarded to the connection status
 * monitor when one is configured.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;
using QUAREVIA.Trader.DataAccess.Network;
using QUAREVIA.Trader.DataAccess.Network.Unicaster;
using QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration;
using QUAREVIA.Trader.DataAccess.Network.Unicaster.FailoverStrategy;
using QUAREVIA.Trader.DataAccess.Resources;
using QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState;
using QUAREVIA.Trader.DataAccess.SessionManager.Session.LoginModule;
using QUAREVIA.Trader.DataAccess.Utility;

namespace QUAREVIA.Trader.DataAccess.SessionManager.Session
{
    /// <summary>
    /// A session with one kind of server over its Unicaster channel. Connect moves it to Connecting and gives the
    /// channel the login failover strategy, which makes the channel connect; once connected, the login module
    /// logs on and the session is Connected, with the relogin strategy on its channel. When the connection drops
    /// the session is Reconnecting until the channel connects again and the login module logs on again.
    /// Disconnect logs a logged-on session off (LoggingOff, then Closed) and cancels a logon in progress (Closed).
    /// A logon that fails, or a channel that gives up, leaves the session NotConnected and raises ConnectionFailed.
    /// Channel events and the login module's work run on the Synchronizer context.
    /// </summary>
    internal abstract class BaseLogicalSession : ILogicalSession, ILoginModuleOwner
    {
        private readonly string _systemNameResourceId;
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Created on first access through LoginModule and reused afterwards, so Logon, Reset and
        /// Logoff all reach the same module.
        /// </summary>
        private BaseLoginModule _loginModule;
        private IOutboundChannel _channel;
        private LogicalSessionStates _state = LogicalSessionStates.NotConnected;
        /// <summary>
        /// Holds the latest estimate from the channel; it is None until the first estimate arrives.
        /// </summary>
        private ConnectionQuality _connectionQuality = ConnectionQuality.None;
        /// <summary>
        /// Set from each Connected failover event and used in log messages.
        /// </summary>
        private string _hostName;
        /// <summary>
        /// Prevents a second Logon from being posted while one is queued or running. It is cleared
        /// whenever the logon must start over: on Connect, on a drop, on a failed relogon and on
        /// stopChannel.
        /// </summary>
        private bool _logonStarted;
        /// <summary>
        /// Port for servers that are listed without one; it stays 0 until SetPortFromConfig runs,
        /// and 0 is also the fallback there.
        /// </summary>
        private int _defaultPort;

        protected BaseLogicalSession(string systemNameResourceId)
        {
            _systemNameResourceId = systemNameResourceId;
        }

        public event EventHandler<StateChangedEventArgs> StateChanged;

        public event EventHandler<ConnectionFailedEventArgs> ConnectionFailed;

        public LogicalSessionStates State
        {
            [DebuggerStepThrough]
            get { return _state; }
        }

        public bool IsConnected
        {
            [DebuggerStepThrough]
            get { return _state == LogicalSessionStates.Connected; }
        }

        /// <summary>
        /// True while the channel is connected to a server.
        /// </summary>
        public bool ConnectionAvailable
        {
            // _channel is null before the first Connect, so this is false until a channel has been
            // taken.
            get { return _channel != null && _channel.IsConnectedAndHasValidSession; }
        }

        public bool IsClosed
        {
            [DebuggerStepThrough]
            get { return _state == LogicalSessionStates.Closed; }
        }

        public string HostName
        {
            [DebuggerStepThrough]
            get { return _hostName; }
        }

        public ConnectionQuality ConnectionQuality
        {
            [DebuggerStepThrough]
            get { return _connectionQuality; }
        }

        public string SystemName
        {
            // Falls back to the resource id itself when no resource text is returned.
            get { return ResourceUtility.GetString(_systemNameResourceId) ?? _systemNameResourceId; }
        }

        public string SystemNameResourceId
        {
            [DebuggerStepThrough]
            get { return _systemNameResourceId; }
        }

        protected abstract UnicasterChannels ChannelName { get; }

        protected abstract PayloadDataType[] PayloadTypes { get; }

        /// <summary>
        /// The NETS subsystem of the servers of the session.
        /// </summary>
        protected abstract int Subsystem { get; }

        protected IOutboundChannel Channel
        {
            [DebuggerStepThrough]
            get { return _channel; }
        }

        /// <summary>
        /// True when the session asks for other servers because those of its location failed after it had
        /// been connected to them.
        /// </summary>
        protected bool ChangeLocation { get; private set; }

        internal BaseLoginModule LoginModule
        {
            get { return _loginModule ?? (_loginModule = CreateLoginModule()); }
        }

        internal abstract BaseLoginModule CreateLoginModule();

        protected abstract void ProcessMessage(PayloadBase payload);

        /// <summary>
        /// The channel tried all its servers and needs new addresses.
        /// </summary>
        protected virtual void ProcessChannelRequiresReconfiguration()
        {
        }

        protected virtual IFailoverStrategyFactory CreateLoginFailoverStrategyFactory()
        {
            return new LoginFailoverStrategyFactory();
        }

        protected virtual IFailoverStrategyFactory CreateReloginFailoverStrategyFactory()
        {
            return new ReloginFailoverStrategyFactory();
        }

        public virtual void Connect()
        {
            lock (_syncRoot)
            {
                // Only a NotConnected or Closed session may connect; in any other state a connect,
                // logon or logoff is already under way, so the call is ignored.
                if (_state != LogicalSessionStates.NotConnected && _state != LogicalSessionStates.Closed)
                {
                    return;
                }
                setState(LogicalSessionStates.Connecting);
                // Clears a flag left over from a previous run so the logon can be posted again.
                _logonStarted = false;
                // Must come before SetFailoverStrategy, because openChannel assigns _channel,
                // which is null on the first Connect.
                openChannel();
                _channel.SetFailoverStrategy(CreateLoginFailoverStrategyFactory());
                // A channel that is already connected gets its logon started here instead of
                // waiting for a Connected failover event.
                if (_channel.IsConnectedAndHasValidSession)
                {
                    startLogon();
                }
            }
        }

        public virtual void Disconnect()
        {
            lock (_syncRoot)
            {
                // NotConnected, Closed and LoggingOff do nothing: there is nothing to cancel, and
                // a logoff under way ends through NotifySessionClosed or NotifyConnectionFailed.
                switch (_state)
                {
                    case LogicalSessionStates.Connecting:
                    case LogicalSessionStates.Reconnecting:
                        // the logon in progress is cancelled: the server has no session to log off
                        LoginModule.Reset();
                        stopChannel();
                        setState(LogicalSessionStates.Closed);
                        break;
                    case LogicalSessionStates.Connected:
                        // The state changes before Logoff so that NotifyConnectionFailed routes a
                        // failure during logoff to Closed instead of treating it as a failed
                        // logon.
                        setState(LogicalSessionStates.LoggingOff);
                        LoginModule.Logoff();
                        break;
                }
            }
        }

        /// <summary>
        /// Sends a payload to the server; false when the channel is not connected.
        /// </summary>
        protected bool SendToChannel(PayloadDataType payloadType, byte[] payloadData)
        {
            // Checked before every send; the warning logs only the payload size, not its content.
            if (!ConnectionAvailable)
            {
                ComponentHome<ILogger>.GetComponent().Warn(string.Format("{0} session: no connection, a message of {1} bytes is not sent.", ChannelName, payloadData.Length));
                return false;
            }
            return _channel.Send(payloadType, payloadData);
        }

        /// <summary>
        /// Points the channel at the servers the AuthService gave ("host:port", or "host" with the port of SetPortFromConfig).
        /// </summary>
        protected void ConfigureChannel(ICollection<string> servers, SecurityToken securityToken)
        {
            // Example: "srv1:5000" gives host srv1 and port 5000, while "srv2" gives srv2 with
            // _defaultPort. Text after a second colon is ignored, and int.Parse throws on a
            // non-numeric port.
            TargetConfiguration[] targets = servers.Select(server =>
            {
                string[] parts = server.Split(':');
                int port = parts.Length > 1 ? int.Parse(parts[1], CultureInfo.InvariantCulture) : _defaultPort;
                return new TargetConfiguration(parts[0], port, Subsystem, false, false);
            }).ToArray();
            // Cleared once new servers are applied; it is set again only by a
            // RequiresReconfiguration event or by a failed relogon.
            ChangeLocation = false;
            ComponentHome<IUnicasterFramework>.GetComponent().ConfigureChannel(ChannelName, targets, securityToken.ClientRomNumber, securityToken.SessionInfo);
        }

        /// <summary>
        /// Reads the port of the servers that come without one from the local setting "&lt;channel&gt;Port".
        /// </summary>
        protected void SetPortFromConfig()
        {
            // The enum name of ChannelName forms the key, so each channel reads its own setting.
            _defaultPort = ConfigurationSettings.GetPersonalLocalValue(ChannelName + "Port", 0);
        }

        protected void ReportProcessingError(Exception exception)
        {
            ComponentHome<ILogger>.GetComponent().Error(string.Format("{0} session failed to process a message from {1}.", ChannelName, _hostName), exception);
        }

        void ILoginModuleOwner.NotifySessionConnected()
        {
            lock (_syncRoot)
            {
                // A logon that completes after Disconnect or after a failure ended the session
                // must not revive it.
                if (_state != LogicalSessionStates.Connecting && _state != LogicalSessionStates.Reconnecting)
                {
                    return;
                }
                // From now on, drops reconnect under the relogin strategy instead of the login
                // one.
                _channel.SetFailoverStrategy(CreateReloginFailoverStrategyFactory());
                setState(LogicalSessionStates.Connected);
            }
        }

        void ILoginModuleOwner.NotifySessionClosed()
        {
            lock (_syncRoot)
            {
                // The channel's reconnecting is stopped before Closed is announced, so it does not
                // reconnect for a session that has logged off.
                stopChannel();
                setState(LogicalSessionStates.Closed);
            }
        }

        void ILoginModuleOwner.NotifyConnectionFailed(Exception exception)
        {
            EventHandler<ConnectionFailedEventArgs> handler;
            lock (_syncRoot)
            {
                // A failure during logoff still ends the session as Closed, and ConnectionFailed
                // is not raised.
                if (_state == LogicalSessionStates.LoggingOff)
                {
                    stopChannel();
                    setState(LogicalSessionStates.Closed);
                    return;
                }
                // Only a relogon with a module that allows it is moved to other servers. The
                // session stays Reconnecting, and clearing _logonStarted lets the next Connected
                // event log on again.
                if (_state == LogicalSessionStates.Reconnecting && LoginModule.IsReconfigurationAllowedOnFailedLogin)
                {
                    ComponentHome<ILogger>.GetComponent().Warn(string.Format("{0} session: relogon to {1} failed, asking for other servers.", ChannelName, _hostName), exception);
                    LoginModule.Reset();
                    _logonStarted = false;
                    ChangeLocation = true;
                    ProcessChannelRequiresReconfiguration();
                    return;
                }
                // A failure reported after the session has already ended is ignored.
                if (_state == LogicalSessionStates.NotConnected || _state == LogicalSessionStates.Closed)
                {
                    return;
                }
                ComponentHome<ILogger>.GetComponent().Error(string.Format("{0} session: logon failed.", ChannelName), exception);
                stopChannel();
                setState(LogicalSessionStates.NotConnected);
                // The handler is copied under the lock and raised after the lock is released.
                handler = ConnectionFailed;
            }
            if (handler != null)
            {
                handler(this, new ConnectionFailedEventArgs(exception));
            }
        }

        /// <summary>
        /// Takes the channel of the session from the Unicaster (a new one after the Unicaster was stopped).
        /// </summary>
        private void openChannel()
        {
            IOutboundChannel channel = ComponentHome<IUnicasterFramework>.GetComponent().GetChannel(ChannelName);
            // The channel is the same as before, so its subscriptions and event hooks are already
            // in place and must not be added twice.
            if (ReferenceEquals(channel, _channel))
            {
                return;
            }
            // Moves each payload subscription from the old channel to the new one.
            foreach (PayloadDataType payloadType in PayloadTypes)
            {
                if (_channel != null)
                {
                    _channel.Unsubscribe(payloadType, ProcessMessage);
                }
                channel.Subscribe(payloadType, ProcessMessage);
            }
            if (_channel != null)
            {
                // Unhooks the old channel so that its events no longer reach this session.
                _channel.ChannelFailover -= postChannelFailover;
                _channel.ConnectionQualityEstimated -= processConnectionQualityEstimated;
            }
            _channel = channel;
            _channel.ChannelFailover += postChannelFailover;
            _channel.ConnectionQualityEstimated += processConnectionQualityEstimated;
        }

        private void stopChannel()
        {
            _logonStarted = false;
            // Only a channel that also implements IOutboundChannelInternal is stopped; for any
            // other channel only the logon flag is cleared.
            var channel = _channel as IOutboundChannelInternal;
            if (channel != null)
            {
                channel.StopReconnectingChannel();
            }
        }

        private void startLogon()
        {
            if (_logonStarted)
            {
                return;
            }
            _logonStarted = true;
            // Logon runs later on the Synchronizer context, outside _syncRoot.
            Synchronizer.Context.Post(_ => LoginModule.Logon(), null);
        }

        private void postChannelFailover(ChannelFailoverEventArgs e)
        {
            // The channel's thread only posts the event; all failover handling runs on the
            // Synchronizer context under the lock.
            Synchronizer.Context.Post(_ => processChannelFailover(e), null);
        }

        private void processChannelFailover(ChannelFailoverEventArgs e)
        {
            lock (_syncRoot)
            {
                switch (e.Status)
                {
                    case ConnectionStatus.Connected:
                        _hostName = e.HostName;
                        // While Connected or LoggingOff, a connection only updates the host name.
                        if (_state == LogicalSessionStates.Connecting || _state == LogicalSessionStates.Reconnecting)
                        {
                            startLogon();
                        }
                        break;
                    case ConnectionStatus.Disconnected:
                    case ConnectionStatus.NetworkUnavailable:
                        if (_state == LogicalSessionStates.Connected)
                        {
                            setState(LogicalSessionStates.Reconnecting);
                        }
                        // This is also true right after the switch to Reconnecting above, so a
                        // drop while Connected resets the module as well.
                        if (_state == LogicalSessionStates.Connecting || _state == LogicalSessionStates.Reconnecting)
                        {
                            // the logon starts again when the channel connects again
                            LoginModule.Reset();
                            _logonStarted = false;
                        }
                        break;
                    case ConnectionStatus.ForcedClosed:
                        // A forced close during a logon becomes a failed logon with
                        // SystemUnavailableException; in the other states it changes nothing here.
                        if (_state == LogicalSessionStates.Connecting || _state == LogicalSessionStates.Reconnecting)
                        {
                            ((ILoginModuleOwner)this).NotifyConnectionFailed(new SystemUnavailableException(SystemName));
                        }
                        break;
                    case ConnectionStatus.RequiresReconfiguration:
                        // Example: servers failing during the first Connecting leave
                        // ChangeLocation false, while a failure in any other state sets it true.
                        ChangeLocation = _state != LogicalSessionStates.Connecting;
                        ProcessChannelRequiresReconfiguration();
                        break;
                }
            }
        }

        private void processConnectionQualityEstimated(ConnectionQualityEstimatedEventArgs e)
        {
            // Written without taking _syncRoot.
            _connectionQuality = e.Quality;
            if (ComponentHome<IConnectionStatusMonitor>.IsComponentConfigured())
            {
                ComponentHome<IConnectionStatusMonitor>.GetComponent().ReportStatus(SystemName, e.HostName, e.Quality);
            }
        }

        private void setState(LogicalSessionStates state)
        {
            // A state that repeats is neither logged nor raised.
            if (_state == state)
            {
                return;
            }
            _state = state;
            ComponentHome<ILogger>.GetComponent().Info(string.Format("{0} session is {1}.", ChannelName, state));
            EventHandler<StateChangedEventArgs> handler = StateChanged;
            if (handler != null)
            {
                // Raised while the caller holds _syncRoot; the lock is re-entrant, so a handler on
                // the same thread can call back into the session.
                handler(this, new StateChangedEventArgs(state));
            }
        }
    }
}
