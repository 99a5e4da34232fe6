/*
 * Logs traders on through StandInLogon and answers the gateway's prompts with a Providers object
 * that the constructor registers with the authentication manager under each of its three
 * interfaces. Each test first sets the delegates on Providers: Passwords builds the replies to a
 * password request and PasswordChange drives the change callback. Providers records every password
 * request and agreement URL, so the tests can count how often the gateway asked. The assertions
 * check the logon results and the traders the gateway sees as logged on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.StandInServers;
using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.GatewayAuthentificationManager;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    /// <summary>
    /// A logon through the session manager asks the providers registered with the gateway authentication manager
    /// (the trading application's dialogs) for the one-time and text passwords, the trader agreement and a password change.
    /// </summary>
    public sealed class GatewaySessionTests : IDisposable
    {
        private readonly StandInLogon _logon = new StandInLogon();
        private readonly Providers _providers = new Providers();

        public GatewaySessionTests()
        {
            IGatewayAuthentificationManager manager = GatewayAuthentificationManagerHome.GetComponent();
            // The casts pick the RegisterProvider overload for each interface, since Providers
            // implements all three.
            manager.RegisterProvider((IPasswordChangeProvider)_providers);
            manager.RegisterProvider((IAuthenticationPasswordProvider)_providers);
            manager.RegisterProvider((ITraderAgreementAcceptanceProvider)_providers);
        }

        public void Dispose()
        {
            _logon.Dispose();
        }

        [Fact]
        public void TheProvidersGiveTheOneTimeAndTextPasswordsAndAcceptTheAgreementThatIsAskedOnlyOnce()
        {
            // Every reply keeps its request's RequestId, and the password is chosen by
            // IsOneTimePasswordRequest.
            _providers.Passwords = requests => requests.Select(r => new ResponsePasswordInfo(r.RequestId, r.IsOneTimePasswordRequest ? "246810" : "1357")).ToArray();

            Assert.Null(_logon.Logon("trader3", "secret3").Exception);
            // Logging off and on again shows what the gateway asks on a second logon of the same
            // trader.
            _logon.Logoff();
            Assert.Null(_logon.Logon("trader3", "secret3").Exception);

            // Passwords are asked on both logons, two requests in all.
            Assert.Equal(2, _providers.PasswordRequests.Count);
            // The first request holds a one-time password entry followed by a text password entry.
            Assert.Equal(new[] { true, false }, _providers.PasswordRequests[0].Select(r => r.IsOneTimePasswordRequest));
            // One URL only: the agreement accepted on the first logon is not asked again on the
            // second.
            Assert.Equal(new[] { "http://127.0.0.1/trader-agreement.html" }, _providers.AgreementUrls);
            // After the logoff and second logon, trader3 alone is logged on.
            Assert.Equal(new[] { "trader3" }, _logon.Servers.Gateway.LoggedOnTraders);
        }

        [Fact]
        public void AnExpiredPasswordIsChangedThroughTheProviderAndTheNextLogonTakesTheNewOne()
        {
            // Marking trader2's password as expired on the gateway makes the logon call
            // RequestPasswordChange.
            GatewayTrader.Find(_logon.Servers.Gateway.Traders, "trader2").PasswordExpired = true;
            PasswordChangeResults change = null;
            // Changes secret2 to changed2 and keeps the result for the check below.
            _providers.PasswordChange = callback => callback.ChangePassword("secret2".ToSecure(), "changed2".ToSecure(), result => change = result);

            // The logon that carried out the change ends with PasswordChangeCompleteException
            // instead of logging on.
            Assert.IsType<PasswordChangeCompleteException>(_logon.Logon("trader2", "secret2").Exception);
            Assert.True(change.Success);
            // The old password is now refused with GatewayLogonAckException.
            Assert.IsType<GatewayLogonAckException>(_logon.Logon("trader2", "secret2").Exception);
            Assert.Null(_logon.Logon("trader2", "changed2").Exception);
            Assert.Equal(new[] { "trader2" }, _logon.Servers.Gateway.LoggedOnTraders);
        }

        /// <summary>
        /// The dialogs of a trading application: answer the gateway's prompts.
        /// </summary>
        private sealed class Providers : IPasswordChangeProvider, IAuthenticationPasswordProvider, ITraderAgreementAcceptanceProvider
        {
            public readonly List<RequestPasswordInfo[]> PasswordRequests = new List<RequestPasswordInfo[]>();
            public readonly List<string> AgreementUrls = new List<string>();
            public Func<RequestPasswordInfo[], ResponsePasswordInfo[]> Passwords;
            public Action<IPasswordChangeCallback> PasswordChange;

            public void RequestPasswordChange(IPasswordChangeCallback callback)
            {
                // PasswordChange must be set by the test before the gateway asks for a change; an
                // unset delegate throws NullReferenceException here.
                PasswordChange(callback);
            }

            public void RequestPasswords(RequestPasswordInfo[] requests, Action<ResponsePasswordInfo[]> passwordsCallback)
            {
                PasswordRequests.Add(requests);
                // The callback is invoked with the replies before RequestPasswords returns.
                passwordsCallback(Passwords(requests));
            }

            public void RequestAcceptance(string url, Action<bool> callback)
            {
                AgreementUrls.Add(url);
                // Every agreement is accepted.
                callback(true);
            }

            public void CancelRequest()
            {
            }

            public void CancelAndCloseDialog()
            {
            }
        }
    }
}
