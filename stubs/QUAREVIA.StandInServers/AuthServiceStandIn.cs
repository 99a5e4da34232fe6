// Stand-in for the trading platform's AuthService web service: authenticates the listed traders, keeps their sessions
// (ROM number and session info) and balances them to the stand-in IMS and data server of this machine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;

namespace QUAREVIA.StandInServers
{
    public sealed class AuthServiceStandIn : ISoapService
    {
        public const string Version = "1.0.0";

        private readonly IList<ListedTrader> _traders;
        private readonly StandInSettings _settings;
        private readonly Dictionary<uint, SecurityToken> _sessions = new Dictionary<uint, SecurityToken>();
        private uint _lastRomNumber;

        public AuthServiceStandIn(IList<ListedTrader> traders, StandInSettings settings)
        {
            _traders = traders;
            _settings = settings;
        }

        public string Namespace { get { return "http://www.vendor.example/Authentication"; } }
        public string BindingName { get { return "AuthServiceSoap"; } }

        /// <summary>ROM numbers of the sessions that are logged in.</summary>
        public uint[] Sessions
        {
            get { lock (_sessions) { return _sessions.Keys.ToArray(); } }
        }

        /// <summary>
        /// Whether a session with this ROM number and session info (the login session token) is logged in.
        /// </summary>
        public bool IsSession(uint romNumber, Guid sessionInfo)
        {
            return isLoggedIn(new SecurityToken { ClientRomNumber = romNumber, SessionInfo = sessionInfo.ToByteArray() });
        }

        public object Call(string method, SoapRequest request)
        {
            switch (method)
            {
                case "GetVersion":
                    return Version;
                case "AuthenticateCqgtExt":
                    return authenticate(request.Text("gwTraderName"), null);
                case "ReauthenticateCqgtExt":
                    return authenticate(request.Text("gwTraderName"), uint.Parse(request.Text("previousRomNumber"), CultureInfo.InvariantCulture));
                case "BalanceClient":
                    return balance(request.Object<SecurityToken>("token"), request.Enum<ServiceTypes>("type"));
                case "LogOut":
                    return endSession(request.Object<SecurityToken>("token"));
                case "ReportClientActivity":
                    return isLoggedIn(request.Object<SecurityToken>("token")) ? RequestStatus.Success : RequestStatus.NotAuthenticated;
            }
            throw new ArgumentException("AuthService has no method " + method);
        }

        private AuthenticationResult authenticate(string traderName, uint? previousRomNumber)
        {
            if (ListedTrader.Find(_traders, traderName) == null)
            {
                return new AuthenticationResult { RequestStatus = RequestStatus.AuthorizationFailed };
            }

            lock (_sessions)
            {
                if (previousRomNumber.HasValue)
                {
                    _sessions.Remove(previousRomNumber.Value);
                }
                var token = new SecurityToken { ClientRomNumber = ++_lastRomNumber, SessionInfo = Guid.NewGuid().ToByteArray() };
                _sessions.Add(token.ClientRomNumber, token);
                return new AuthenticationResult { RequestStatus = RequestStatus.Success, Token = token };
            }
        }

        private BalancingResult balance(SecurityToken token, ServiceTypes types)
        {
            if (!isLoggedIn(token))
            {
                return new BalancingResult { RequestStatus = RequestStatus.NotAuthenticated, Servers = new ServerInfo[0] };
            }

            var servers = new List<ServerInfo>();
            foreach (var server in new[] { Tuple.Create(ServiceTypes.MetadataServer, _settings.ImsPort), Tuple.Create(ServiceTypes.DataServer, _settings.DataServerPort) })
            {
                if ((types & server.Item1) == 0)
                {
                    continue;
                }
                if (server.Item2 == 0)
                {
                    var status = server.Item1 == ServiceTypes.DataServer ? RequestStatus.NoAvailableDataServers : RequestStatus.NoAvailableMetadataServers;
                    return new BalancingResult { RequestStatus = status, Servers = new ServerInfo[0] };
                }
                servers.Add(new ServerInfo { ServiceType = server.Item1, ExternalAddress = "127.0.0.1:" + server.Item2.ToString(CultureInfo.InvariantCulture) });
            }
            return new BalancingResult { RequestStatus = RequestStatus.Success, Servers = servers.ToArray() };
        }

        private RequestStatus endSession(SecurityToken token)
        {
            lock (_sessions)
            {
                return isLoggedIn(token) && _sessions.Remove(token.ClientRomNumber) ? RequestStatus.Success : RequestStatus.NotAuthenticated;
            }
        }

        private bool isLoggedIn(SecurityToken token)
        {
            lock (_sessions)
            {
                SecurityToken session;
                return token != null && token.SessionInfo != null && _sessions.TryGetValue(token.ClientRomNumber, out session)
                       && session.SessionInfo.SequenceEqual(token.SessionInfo);
            }
        }
    }
}
