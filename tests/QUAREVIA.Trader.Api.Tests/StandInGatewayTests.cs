using System;
using System.Collections.Concurrent;
using System.Threading;
using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;
using QUAREVIA.Trader.DataAccess.IMS;
using QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    /// <summary>
    /// What the servers do to a trader logged on through the session manager: the gateway's forced logoff, and the IMS's
    /// refusal of a login session token that the AuthService does not hold.
    /// </summary>
    public sealed class StandInGatewayTests : IDisposable
    {
        private readonly StandInLogon _logon = new StandInLogon();

        public void Dispose()
        {
            _logon.Dispose();
        }

        [Fact]
        public void AForcedLogoffReachesTheLoggedOnSession()
        {
            // The event can be raised on another thread, and TryTake with a timeout lets the test
            // wait for it.
            var forcedLogoffs = new BlockingCollection<QUAREVIALocalizableException>();
            _logon.SessionManager.ForcedLogoffEvent += forcedLogoffs.Add;
            Assert.Null(_logon.Logon("trader2", "secret2").Exception);

            // The return value is the number of sessions logged off, and trader2 holds exactly
            // one.
            Assert.Equal(1, _logon.Servers.Gateway.ForceLogoff("trader2", "Logged off by the administrator."));

            QUAREVIALocalizableException forcedLogoff;
            Assert.True(forcedLogoffs.TryTake(out forcedLogoff, StandInLogon.Wait));
            Assert.Equal("Logged off by the administrator.", forcedLogoff.Message);
            // After the forced logoff, the gateway no longer lists the trader.
            Assert.Empty(_logon.Servers.Gateway.LoggedOnTraders);
        }

        [Fact]
        public void TheImsRefusesATokenThatTheAuthServiceNoLongerHolds()
        {
            // the AuthService ends the session it issued just before the IMS session logs in with its token
            ImsSessionHome.GetComponent().StateChanged += (sender, e) =>
            {
                // The handler sees every state change, but only Connecting falls before the IMS
                // login that uses the token.
                if (e.State == LogicalSessionStates.Connecting)
                {
                    SecurityToken token = _logon.SessionManager.AuthResult.Token;
                    new AuthServiceWrapperImpl(new[] { _logon.Servers.Soap.AuthServiceUrl }).LogoutAsync(token.ClientRomNumber, token.SessionInfo);
                    // LogoutAsync does not wait, so the test spins until the AuthService holds no
                    // session before letting the IMS login go on.
                    Assert.True(SpinWait.SpinUntil(() => _logon.Servers.Soap.AuthService.Sessions.Length == 0, StandInLogon.Wait));
                }
            };

            // The refused token surfaces as missing instrument metadata, and no IMS login remains.
            Assert.IsType<InstrumentMetadataNotAvailableException>(_logon.Logon("trader1", "secret1").Exception);
            Assert.Empty(_logon.Servers.Ims.LoggedInTraders);
        }
    }
}
