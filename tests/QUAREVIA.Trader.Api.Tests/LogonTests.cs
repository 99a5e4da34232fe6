/*
 * Drives logons and logoffs through StandInLogon and checks what each in-process server records,
 * the accounts the gateway session reports, the connection status events and the feature flags.
 * The constructor attaches the AccountsReceived and ConnectionStatusChanged handlers before any
 * test logs on, so the events of the logon itself are caught. Dispose ends the logon and its
 * servers. Status events are added and read under a lock on their list, and statusEvents hands out
 * a copy so that asserts enumerate a snapshot.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using QUAREVIA.StandInServers;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.IMS;
using QUAREVIA.Trader.DataAccess.SCWebService;
using QUAREVIA.Trader.DataAccess.SessionManager;
using QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState;
using QUAREVIA.Trader.DataAccess.SessionManager.FeatureEnablement;
using QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.SmartClientwebService;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    /// <summary>
    /// The session manager logs on to and off the stand-in servers (hosted in-process) as a caller asks it,
    /// through the SmartClient, the gateway, the AuthService and the IMS; the logon completes when the account manager
    /// reports the accounts ready to the gateway session.
    /// </summary>
    public sealed class LogonTests : IDisposable
    {
        /// <summary>
        /// Shared limit for each wait on something the servers do asynchronously.
        /// </summary>
        private static readonly TimeSpan Wait = StandInLogon.Wait;

        private readonly StandInLogon _logon = new StandInLogon();
        private readonly StandInHost _servers;
        /// <summary>
        /// Guarded by a lock on itself; read only through statusEvents.
        /// </summary>
        private readonly List<ConnectionQualityInfo> _statusEvents = new List<ConnectionQualityInfo>();
        /// <summary>
        /// Set by the gateway session's AccountsReceived event; null until the accounts arrive.
        /// </summary>
        private AccountData[] _accounts;
        private readonly ISessionManager _sessionManager;

        public LogonTests()
        {
            _servers = _logon.Servers;
            _sessionManager = _logon.SessionManager;
            IGatewaySession gateway = GatewaySessionHome.GetComponent();
            gateway.AccountsReceived += accounts => _accounts = accounts;
            ComponentHome<IConnectionStatusMonitor>.GetComponent().ConnectionStatusChanged += (sender, e) =>
            {
                lock (_statusEvents)
                {
                    _statusEvents.Add(e.Info);
                }
            };
        }

        public void Dispose()
        {
            _logon.Dispose();
        }

        [Fact]
        public void LogonReachesEveryServerAndLogoffLeavesThem()
        {
            // The trader id 1001, the location and the accounts 500101 and 500102 asserted below
            // are what the servers hold for trader1.
            SessionManagerResponseArgs result = _logon.Logon("trader1", "secret1");

            Assert.Null(result.Exception);
            Assert.True(result.Success);
            Assert.Equal("CHICAGO", result.TraderLoginInfo.Location);
            Assert.Equal(1001, _sessionManager.GatewayTraderId);
            Assert.True(_sessionManager.IsAuthenticated);
            Assert.Equal(new[] { 500101, 500102 }, _accounts.Select(a => a.AccountID));
            Assert.Equal(new[] { "trader1" }, _servers.Gateway.LoggedOnTraders);
            Assert.Equal(new[] { 1001 }, _servers.Ims.LoggedInTraders);
            // Each service sends its own status events, so Normal is looked for separately under
            // the SystemName of the gateway session and of the IMS session.
            Assert.Contains(statusEvents(), e => e.Quality == ConnectionQuality.Normal && e.ServiceName == GatewaySessionHome.GetComponent().SystemName);
            Assert.Contains(statusEvents(), e => e.Quality == ConnectionQuality.Normal && e.ServiceName == ImsSessionHome.GetComponent().SystemName);
            Assert.True(FeatureEnablementsManagerHome.GetComponent().IsSMARTEnabled);
            // Parsing an order through the SmartClient web service with the session's id and token
            // shows that the logon is accepted there too.
            Assert.Equal("BUY", parseBatchOrders("BUY 2 EP MKT").Tables["ParsedOrder"].Rows[0]["Side"]);

            _logon.Logoff();

            Assert.False(_sessionManager.IsAuthenticated);
            Assert.Empty(_servers.Gateway.LoggedOnTraders);
            // The gateway's trader list is checked at once after Logoff, while the IMS and
            // AuthService lists get up to Wait to empty.
            Assert.True(SpinWait.SpinUntil(() => _servers.Ims.LoggedInTraders.Length == 0 && _servers.Soap.AuthService.Sessions.Length == 0, Wait));
        }

        [Fact]
        public void AWrongPasswordEndsInTheGatewayLogonFailure()
        {
            // The wrong password gets as far as the gateway logon, so the error is a
            // GatewayLogonAckException and no AuthService session stays open.
            SessionManagerResponseArgs result = _logon.Logon("trader1", "wrong");

            var failure = Assert.IsType<GatewayLogonAckException>(result.Exception);
            Assert.True(failure.IsUsernameOrPasswordRelatedError);
            Assert.Equal(GatewayStandIn.LogonFailedMessage, failure.Message);
            Assert.Empty(_servers.Gateway.LoggedOnTraders);
            Assert.Empty(_servers.Soap.AuthService.Sessions);
        }

        [Fact]
        public void AnUnknownUserEndsInTheSmartClientError()
        {
            // An unknown user fails at the SmartClient step, so the gateway never sees a logon.
            SessionManagerResponseArgs result = _logon.Logon("nobody", "secret1");

            var failure = Assert.IsType<SmartClientServiceException>(result.Exception);
            Assert.True(failure.IsUsernameOrPasswordRelated);
            Assert.Equal("The user name or password is incorrect.", failure.LocalizedMessage);
            Assert.Empty(_servers.Gateway.LoggedOnTraders);
        }

        [Fact]
        public void TheGatewaySessionLogsOnAgainWhenItsServerIsBack()
        {
            // trader2 has other feature enablements than trader1: SMART off and OCO on.
            Assert.Null(_logon.Logon("trader2", "secret2").Exception);
            IGatewaySession gateway = GatewaySessionHome.GetComponent();
            Assert.False(FeatureEnablementsManagerHome.GetComponent().IsSMARTEnabled);
            Assert.True(FeatureEnablementsManagerHome.GetComponent().IsOCOEnabled);

            // The session must leave Connected and report Unavailable before the server is started
            // again; otherwise the reconnect below would prove nothing.
            _servers.Gateway.Stop();
            Assert.True(SpinWait.SpinUntil(() => gateway.State != LogicalSessionStates.Connected, Wait));
            Assert.True(SpinWait.SpinUntil(() => statusEvents().Any(e => e.ServiceName == gateway.SystemName && e.Quality == ConnectionQuality.Unavailable), Wait));

            _servers.Gateway.Start();

            // The test makes no call here, so the session reconnects and logs on again by itself.
            Assert.True(SpinWait.SpinUntil(() => gateway.State == LogicalSessionStates.Connected, Wait));
            Assert.Equal(new[] { "trader2" }, _servers.Gateway.LoggedOnTraders);
            // Last picks the newest gateway event, which must be Normal again after the
            // Unavailable one.
            Assert.Equal(ConnectionQuality.Normal, statusEvents().Last(e => e.ServiceName == gateway.SystemName).Quality);
        }

        /// <summary>
        /// Calls the asynchronous ParseBatchOrders with the gateway session's id, token and
        /// location, and blocks until the callback sets the event; only the callback's result
        /// argument is kept.
        /// </summary>
        private static ParsedOrdersExtDS parseBatchOrders(params string[] orders)
        {
            IGatewaySession gateway = GatewaySessionHome.GetComponent();
            var done = new ManualResetEventSlim();
            ParsedOrdersExtDS result = null;
            // The session id is formatted with the invariant culture, so the string does not
            // depend on the machine's number settings.
            SCWebServiceHome.GetComponent().ParseBatchOrders(gateway.SessionId.ToString(CultureInfo.InvariantCulture), gateway.SessionToken,
                gateway.LocationId, orders, (r, ex) => { result = r; done.Set(); });
            Assert.True(done.Wait(Wait));
            return result;
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while the event handler
        /// keeps adding to the list.
        /// </summary>
        private ConnectionQualityInfo[] statusEvents()
        {
            lock (_statusEvents)
            {
                return _statusEvents.ToArray();
            }
        }
    }
}
