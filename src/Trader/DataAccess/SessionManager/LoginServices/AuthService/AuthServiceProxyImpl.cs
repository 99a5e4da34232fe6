/*
 * Implements the auth service proxy by forwarding each call to one generated web service client
 * and exposing that client's Url directly. Calls that need session credentials first build a
 * SecurityToken from the ROM number and the session bytes.
 */
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using QUAREVIA.Trader.Core.Config;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
    public class AuthServiceProxyImpl : IAuthServiceProxy
    {
        /// <summary>
        /// There is one client per proxy instance, so changing Url redirects every later call made
        /// through this proxy.
        /// </summary>
        private readonly AuthServiceWebReference.AuthService _authService = new AuthServiceWebReference.AuthService();

        #region IAuthServiceProxy Members

        public string Url
        {
            [DebuggerStepThrough]
            get { return _authService.Url; }
            [DebuggerStepThrough]
            set { _authService.Url = value; }
        }

        /// <summary>
        /// Calls the client's extended authenticate method and passes the client info string
        /// through unchanged.
        /// </summary>
        public AuthenticationResult Authenticate(int gwTraderId, string gwTraderName, string gwLocationCode, string clientInfo)
        {
            return _authService.AuthenticateCqgtExt(gwTraderId, gwTraderName, gwLocationCode, clientInfo);
        }

        /// <summary>
        /// The client method takes previousRomNumber after clientInfo, so the arguments are
        /// reordered here.
        /// </summary>
        public AuthenticationResult ReauthenticateCqgt(int gwTraderId, string gwTraderName, string gwLocationCode, uint previousRomNumber, string clientInfo)
        {
            return _authService.ReauthenticateCqgtExt(gwTraderId, gwTraderName, gwLocationCode, clientInfo, previousRomNumber);
        }

        public BalancingResult BalanceClient(uint clientRomNumber, byte[] sessionInfo, ServiceTypes type, bool changeLocation)
        {
            return _authService.BalanceClient(createSecurityToken(clientRomNumber, sessionInfo), type, changeLocation);
        }

        public string GetVersion()
        {
            return _authService.GetVersion();
        }

        public RequestStatus LogOut(uint clientRomNumber, byte[] sessionInfo)
        {
            return _authService.LogOut(createSecurityToken(clientRomNumber, sessionInfo));
        }

        public RequestStatus ReportClientActivity(uint clientRomNumber, byte[] sessionInfo)
        {
            return _authService.ReportClientActivity(createSecurityToken(clientRomNumber, sessionInfo));
        }

        public void Discover()
        {
            _authService.Discover();
        }

        #endregion

        /// <summary>
        /// A new token is built for each call from the caller's ROM number and session bytes, with
        /// no other properties set.
        /// </summary>
        private static SecurityToken createSecurityToken(uint clientRomNumber, byte[] sessionInfo)
        {
            return new SecurityToken
                {
                    ClientRomNumber = clientRomNumber,
                    SessionInfo = sessionInfo
                };
        }
    }
}
