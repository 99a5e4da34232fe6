using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Security;
using QUAREVIA.Trader.Core.Config;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Network.Unicaster;
using QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration;
using QUAREVIA.Trader.DataAccess.SCWebService;
using QUAREVIA.Trader.DataAccess.SessionManager.FeatureEnablement;
using QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService;
using QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.SmartClientwebService;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;
using Unity;


namespace QUAREVIA.Trader.DataAccess.SessionManager
{
    /// <summary>
    /// <para>Internal implementation of session manager.</para>
    /// </summary>
    internal sealed class SessionManagerImpl : ISessionManager, IRunnableComponent
    {
        /// <summary>
        /// The registered session that implements IGatewaySession; set in Start and cleared in
        /// Stop. It is connected on its own, ahead of the other sessions.
        /// </summary>
        private IGatewaySession _gatewaySession;

        /// <summary>
        /// Last AuthenticationResult from authentication service or null if not authenticated.
        /// </summary>
        private AuthenticationResult _lastAuthResult;
        /// <summary>
        /// Unlike _lastAuthResult, this is never cleared on logoff, so AuthResult keeps returning
        /// the last token.
        /// </summary>
        private AuthenticationResult _lastSuccessfulAuthResult;

        /// <summary>
        /// Zero disables balancing. Start sets the bits from the override settings and Stop resets
        /// them.
        /// </summary>
        private ServiceTypes _balancingServiceFlags;
        private bool _loggedInAuthService;
        private TraderLoginInfo2 _result;
        /// <summary>
        /// Set by Logoff and cleared once every session reports closed. Each asynchronous logon
        /// step checks it, so a logoff stops further connects.
        /// </summary>
        private bool _isLogOutInProgress;
        private readonly ILogger _logger;
        private readonly IAuthServiceWrapper _authService;
        private readonly IUnicasterFramework _unicaster;
        private Action<SessionManagerResponseArgs> _logonCallback;
        private Action _logoffCallback;
        /// <summary>
        /// Kept in registration order. Logon counts as complete when every entry here is also in
        /// _connectedSessions.
        /// </summary>
        private readonly Queue<ILogicalSession> _sessions = new Queue<ILogicalSession>();
        /// <summary>
        /// Keyed by SystemName, so two sessions sharing a name count as one connected session.
        /// </summary>
        private readonly Dictionary<string, ILogicalSession> _connectedSessions = new Dictionary<string, ILogicalSession>();
        /// <summary>
        /// One entry per service type. A later session of the same type replaces the earlier one
        /// here, but both stay in _sessions.
        /// </summary>
        private readonly IDictionary<ServiceTypes, IConfigurableSession> _configurableSessionsByType = new Dictionary<ServiceTypes, IConfigurableSession>();
        private string _gwTraderLocation = string.Empty;
        /// <summary>
        /// Static, so every instance uses one key. The Contains check before adding means at most
        /// one rebalance retry is ever pending.
        /// </summary>
        private static readonly Guid _rebalanceCallGuid = Guid.NewGuid();
        private readonly Random _randomizer = new Random();
        private SecureString _password = new SecureString();
        /// <summary>
        /// Random.Next excludes its upper bound, so retry delays run from 30 to 59 seconds.
        /// </summary>
        private const int MIN_REBALANCE_TIMEOUT_IN_SECONDS = 30;
        private const int MAX_REBALANCE_TIMEOUT_IN_SECONDS = 60;

        [InjectionConstructor]
        public SessionManagerImpl(
            [Dependency("Logger")] ILogger logger,
            [Dependency("AuthServiceWrapper")] IAuthServiceWrapper authService,
            [Dependency("Unicaster")] IUnicasterFramework unicaster)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");
            QUAREVIAUtils.VerifyArgumentNotNull(authService, "authService");
            QUAREVIAUtils.VerifyArgumentNotNull(unicaster, "unicaster");
            _logger = logger;
            _authService = authService;
            _unicaster = unicaster;
        }

        /// <summary>
        /// <para>Gets or sets a value indicating whether to use demo login (TRUE) or normal login (FALSE).</para>
        /// </summary>
        public bool DemoMode { get; private set; }

        /// <summary>
        /// <para>Gets or sets user name to use on login.</para>
        /// </summary>
        public string UserName { get; private set; }

        /// <summary>
        /// <para>Gets or sets user password to use on login as SecureString.</para>
        /// </summary>
        public SecureString Password { get { return _password; } set { _password = value; } }

        /// <summary>
        /// <para>Gets gateway trader id.</para>
        /// </summary>
        public int GatewayTraderId { get { return _gatewaySession != null ? _gatewaySession.GatewayTraderId : 0; } }

        /// <summary>
        /// <para>Gets inactivity timeout on session protocol in minutes.</para>
        /// </summary>
        public int InactivityTimeout { get { return _gatewaySession != null ? _gatewaySession.InactivityTimeout : 0; } }
        
        /// <summary>
        /// <para>Gets the collection of new servers URIs.</para>
        /// </summary>
        public IEnumerable<string> NewsServers { get; private set; } 

        /// <summary>
        /// <para>Register session for receiving notifications from it.</para>
        /// </summary>
        /// <param name="session">Session instance to be registered.</param>
        private void registerSession(ILogicalSession session)
        {
            // Subscriptions are made before the session joins the queue, so its first state change
            // is already observed.
            if (session == null) { throw new ArgumentNullException("session"); }

            var configurableSession = session as IConfigurableSession;
            if (configurableSession != null)
            {
                // The indexer overwrites instead of throwing on a repeated service type.
                _configurableSessionsByType[configurableSession.ServiceType] = configurableSession;
                configurableSession.BalancingRequired += processBalancingRequired;
            }

            session.StateChanged += sessionStateChanged;
            session.ConnectionFailed += processConnectionFailed;
        
            _sessions.Enqueue(session);
        }

        /// <summary>
        /// <para>Process cases when session state has changed.</para>
        /// </summary>
        /// <param name="sender">Object where state has changed.</param>
        /// <param name="e">Event args.</param>
        private void sessionStateChanged(object sender, StateChangedEventArgs e)
        {
            var session = sender as ILogicalSession;
            // Events with null args, or from a sender that is not an ILogicalSession, are ignored.
            if (e == null || session == null)
            {
                return;
            }

            if (e.State == LogicalSessionStates.Connected)
            {
                _logger.Debug(string.Format("SessionManager: Session [{0}] is connected. Add to list of connected sessions.", session.SystemName));
                // The indexer makes a repeated Connected notice harmless; it is never counted
                // twice.
                _connectedSessions[session.SystemName] = session;
                checkWholeLoginComplete();
            }
            else if (e.State == LogicalSessionStates.Closed)
            {
                _logger.Debug(string.Format("SessionManager: Session [{0}] is closed. Remove from list of connected sessions.", session.SystemName));
                // Removing an unknown name is a no-op. A Closed notice still runs the logoff
                // check, which also fires when no logoff was requested; then only the flag is
                // reset.
                _connectedSessions.Remove(session.SystemName);
                checkWholeLogoffComplete();
            }
        }

        /// <summary>
        /// Event that fires after forced logoff occurs
        /// </summary>
        public event Action<QUAREVIALocalizableException> ForcedLogoffEvent;

        /// <summary>
        /// <para>Process receiving forced logoff message.</para>
        /// </summary>
        /// <param name="exception">ForcedLogoffReceivedException instance or null.</param>
        private void processGatewayForcedLogoff(QUAREVIALocalizableException exception)
        {
            // A forced logoff that arrives while the gateway is still connecting is ignored.
            if (_gatewaySession != null && _gatewaySession.State == LogicalSessionStates.Connecting)
            {
                return;
            }

            // While a logon is pending, the forced logoff fails that logon. Otherwise it goes to
            // subscribers, or is dropped if there are none.
            if (_logonCallback != null)
            {
                fireLogonFailed(exception);
            }
            else if (ForcedLogoffEvent != null)
            {
                ForcedLogoffEvent(exception);
            }
        }

        /// <summary>
        /// <para>Process notifying about inactivity timeout elapse.</para>
        /// </summary>
        private void processInactivityTimeoutElapsed()
        {
            _logger.Info("SessionManager: Handle session inactivity timeout. Initiate ForcedLogoff.");

            // With no subscribers, the inactivity timeout has no effect here.
            if (ForcedLogoffEvent != null)
            {
                ForcedLogoffEvent(new SessionInactivityTimeoutException());
            }
        }

        /// <summary>
        /// Notifies on reauthentication failures and allows to prolong session timeout
        /// </summary>
        public event Action<CancelEventArgs> OnReauthenticationError;

        /// <summary>
        /// <para>Process connection failure occurrences.</para>
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">ConnectionFailed event args.</param>
        private void processConnectionFailed(object sender, ConnectionFailedEventArgs e)
        {
            if (_gatewaySession != null)
            {
                // Unsubscribing stops a late accounts message from continuing a logon that has
                // already failed.
                _gatewaySession.AccountsReceived -= processGatewayReceivedAccounts;
            }

            fireLogonFailed(e.Exception);
        }

        /// <summary>
        /// Notify callback about logon failure.
        /// </summary>
        /// <param name="ex">Exception that was received.</param>
        private void fireLogonFailed(Exception ex)
        {
            // The callback is posted, and cleared right after, so a later completion or failure
            // cannot report this logon again. _loggedInAuthService is left unchanged here.
            onCallback(_logonCallback, new SessionManagerResponseArgs(ex));
            _logonCallback = null;

            logoffFromAuthServiceAndClearAuthResult();
        }

        /// <summary>
        /// <para>Check if logon to all sessions is completed successfully.</para>
        /// </summary>
        private void checkWholeLoginComplete()
        {
            // Example: with three registered sessions, this fires when the third connects. The
            // callback is null after that, so later reconnects post nothing.
            if (_connectedSessions.Count == _sessions.Count)
            {
                onCallback(_logonCallback, new SessionManagerResponseArgs(_result));
                _logonCallback = null;
            }
        }

        /// <summary>
        /// <para>Check if logoff from all sessions is completed successfully.</para>
        /// </summary>
        private void checkWholeLogoffComplete()
        {
            // Also reached when no sessions were connected at all, so a Logoff with nothing open
            // completes at once.
            if (_connectedSessions.Count == 0)
            {
                onCallback(_logoffCallback);
                _logoffCallback = null;
                _isLogOutInProgress = false;
            }
        }

        /// <summary>
        /// <para>Call method in Synchronizer to notify callback listener.</para>
        /// </summary>
        /// <param name="callback">Callback to process.</param>
        /// <param name="args">Parameters for callback.</param>
        private void onCallback(Action<SessionManagerResponseArgs> callback, SessionManagerResponseArgs args)
        {
            if (callback != null)
            {
                // Queued on Synchronizer.Context instead of being called inline on the thread that
                // raised the session event.
                Synchronizer.Context.Post(state => callback(args), null);
            }
        }

        /// <summary>
        /// <para>Call callback with no parameters.</para>
        /// </summary>
        /// <param name="callback">Callback to process.</param>
        private void onCallback(Action callback)
        {
            if (callback != null)
            {
                Synchronizer.Context.Post(state => callback(), null);
            }
        }

        /// <summary>
        /// Last AuthenticationResult from authentication service
        /// </summary>
        public AuthenticationResult AuthResult { [DebuggerStepThrough]get { return _lastSuccessfulAuthResult; } }
        /// <summary>
        /// IsAuthenticated from interface
        /// </summary>
        public bool IsAuthenticated { [DebuggerStepThrough]get { return _loggedInAuthService; } }
        
        /// <summary>
        /// Login to authentication service
        /// </summary>
        private void logonToAuthenticationService()
        {
            // Goes on only if _lastAuthResult is already set once GetVersion has been issued. The
            // authentication chain itself continues in processAuthServiceVersion.
            if (!doAuthServiceLogon())
            {
                return;
            }

            foreach (var session in _sessions)
            {
                // The gateway session was already connected from processTraderLoginInfoResponse.
                if (session != _gatewaySession)
                {
                    // Checked before every Connect, because a logoff can start between connects.
                    if (_isLogOutInProgress)
                    {
                        return;
                    }

                    session.Connect();
                }
            }
        }

        /// <summary>
        /// <para>Perform logon and send a request to SmartClientService for login information.</para>
        /// <para>Method attempts to do LOGON sequence. If application is not allowed to perform further LOGON process, error number will be 0.</para>
        /// </summary>
        /// <param name="userName">User name.</param>
        /// <param name="password">Password.</param>
        /// <param name="demo">Use DEMO server or not.</param>
        /// <param name="processLogOnFinished">Callback to process result of logon operation.</param>
        public void Logon(string userName, string password, bool demo, Action<SessionManagerResponseArgs> processLogOnFinished)
        {
            // The delivery specification is optional and is used here only for the log line.
            var delivery = ComponentHome<IDeliverySpecification>.IsComponentConfigured() ? ComponentHome<IDeliverySpecification>.GetComponent().GetDeliveryName() : "Custom delivery";
            _logger.Info("SessionManager is logging on. Delivery name: " + delivery);
            UserName = userName;
            // Only the SecureString copy is kept; the plain string stays with the caller.
            Password = password.ToSecure();
            DemoMode = demo;
            // Dropping a leftover logoff callback stops a late session close from a previous
            // logoff from invoking it.
            _logoffCallback = null;
            _logonCallback = processLogOnFinished;

            // The unicaster is reused across logons. In this class only LogoffAndCloseChannels
            // stops it.
            if (!_unicaster.IsRunning)
                _unicaster.Start();
            
            // Without the SC web service there is no update check and no gateway channel setup,
            // and _result keeps its previous value.
            if (!ComponentHome<ISCWebService>.IsComponentConfigured())
            {
                logonToAuthenticationService();
            }
            else
            {
                var assemblyVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                var version = string.Format("{0}.{1}.{2}", assemblyVersionInfo.FileMajorPart, assemblyVersionInfo.FileMinorPart, assemblyVersionInfo.FileBuildPart);
                // Cleared so a failed request cannot report the previous login info.
                _result = null;
                ComponentHome<ISCWebService>.GetComponent().GetTraderLoginInformation(userName, version, processTraderLoginInfoResponse);
            }
        }

        /// <summary>
        /// <para>Logoff from all sessions and authentication service.</para>
        /// </summary>
        /// <param name="processLogOffFinished">Callback to process finishing of logoff operation.</param>
        public void Logoff(Action processLogOffFinished)
        {
            // Set first so that logon steps already in flight stop connecting sessions.
            _isLogOutInProgress = true;
            // Cancels any scheduled rebalance retry.
            PendingCalls.Remove(_rebalanceCallGuid);

            if (_gatewaySession != null)
            {
                _gatewaySession.ForcedLogoffEvent -= processGatewayForcedLogoff;
            }

            foreach (var session in _sessions.ToArray())
            {
                session.Disconnect();
            }

            LogoffFromAuthService();
            // Sessions that close synchronously inside Disconnect run the logoff check before this
            // callback is set. The explicit check below then delivers it.
            _logoffCallback = processLogOffFinished;
            checkWholeLogoffComplete();
        }

        /// <summary>
        /// <para>Logoff from all sessions and stop Unicaster when logoff is finished.</para>
        /// </summary>
        /// <param name="logoffCompleted">Callback to process finishing of logoff operation.</param>
        public void LogoffAndCloseChannels(Action logoffCompleted)
        {
            Logoff(() =>
            {
                // The unicaster is stopped before the caller's callback runs.
                processLogoffFinished();
                if (logoffCompleted != null)
                {
                    logoffCompleted();
                }
            });
        }

        /// <summary>
        /// <para>Stop Unicaster after logoff.</para>
        /// </summary>
        private void processLogoffFinished()
        {
            _unicaster.Stop();
        }

        /// <summary>
        /// <para>Process notification about finishing request login server url from service controller.</para>
        /// </summary>
        /// <param name="result">Login server info.</param>
        /// <param name="exception">Exception that was received at request.</param>
        private void processTraderLoginInfoResponse(TraderLoginInfo2 result, Exception exception)
        {
            if (result == null)
            {
                // Called directly, not posted, and the callback stays set.
                _logonCallback(new SessionManagerResponseArgs(exception));
                return;
            }

            // A required update ends the logon with no session connected. The result is passed
            // back so the caller can see the update info.
            if (isApplicationUpdatesRequired(result.Update))
            {
                _logger.Info("SessionManager: software upgrade is obligatory, further logon is not allowed.");
                _logonCallback(new SessionManagerResponseArgs(result));
                return;
            }

            _gwTraderLocation = result.Location;
            // Must be set before any session connects.
            Core.Config.Configuration.SetDataFeedVersionProvidedByGateway(result.DataFeedVersion);
            _logger.Info("Application is set up to use DataFeedVersion = " + Core.Config.Configuration.DataFeedVersion);
            _result = result;
            // With the override on, the configured AuthService URLs are kept.
            if (!Core.Config.Configuration.AuthServiceOverride)
            {
                _authService.SetAuthServiceUrls(result.LoginServers);
            }

            NewsServers = result.NewsServers;

            // With the gateway override on, the channel keeps its existing configuration, but the
            // gateway session is still connected below.
            if (ComponentHome<IGatewaySession>.IsComponentConfigured() && !QUAREVIA.Trader.Core.Config.Configuration.GatewayOverride)
            {
                // generate a random Id to this group
                var groupId = Guid.NewGuid();
                var groupIdArray = groupId.ToByteArray();

                // the services below will connect to this same gateway, but with different transport settings
                // we add them all to the same group
                _unicaster.ConfigureChannel(UnicasterChannels.Gateway, getGatewayServiceList(result), 0, groupIdArray);

            }

            if (ComponentHome<IGatewaySession>.IsComponentConfigured())
            {
                // Checked before subscribing, so a logoff that started meanwhile leaves no
                // handlers attached.
                if (_isLogOutInProgress)
                {
                    return;
                }

                // Subscribed before Connect so accounts that arrive during connect are caught. The
                // chain then continues: accounts, feature enablements, AuthService, then the other
                // sessions.
                _gatewaySession.AccountsReceived += processGatewayReceivedAccounts;
                _gatewaySession.ForcedLogoffEvent += processGatewayForcedLogoff;

                _gatewaySession.Connect();
            }
            else
            {
                logonToAuthenticationService();
            }
        }

        /// <summary>
        /// <para>Process notification about user accounts received from the gateway.</para>
        /// </summary>
        /// <param name="accounts">User accounts.</param>
        private void processGatewayReceivedAccounts(AccountData[] accounts)
        {
            // A one-shot handler: only the first accounts message continues the logon, and it does
            // so on Synchronizer.Context.
            _gatewaySession.AccountsReceived -= processGatewayReceivedAccounts;
            Synchronizer.Context.Post(state => processGatewayLoggedIn(), null);
        }

        private void processGatewayLoggedIn()
        {
            // SessionId is formatted with the invariant culture so the string does not depend on
            // locale.
            ComponentHome<IFeatureEnablementsManager>.GetComponent().Initialize(
                _gatewaySession.SessionId.ToString(CultureInfo.InvariantCulture),
                _gatewaySession.SessionToken,
                _gatewaySession.LocationId,
                processFeatureEnablementsReceived);
        }

        private void processFeatureEnablementsReceived(Exception error)
        {
            // If a logoff started meanwhile, the result is dropped.
            if (_isLogOutInProgress)
            {
                return;
            }

            if (error == null)
            {
                logonToAuthenticationService();
            }
            else
            {
                // Invoked directly, not posted, and the callback is not cleared.
                _logonCallback.Invoke(new SessionManagerResponseArgs(error));
            }
        }

        #region Authentication Servers support

        /// <summary>
        /// True until doAuthServiceLogon finds an authentication result, and again after a logoff.
        /// </summary>
        private bool suppressAuthServiceErrors { [DebuggerStepThrough]get { return !_loggedInAuthService; } }

        /// <summary>
        /// <para>Performs authentication service login. Returns TRUE if OK or FALSE if reauthorization should be denied.</para>
        /// </summary>
        /// <returns>TRUE if OK or FALSE if reauthorization should be denied.</returns>
        private bool doAuthServiceLogon()
        {
            // Cleared first so that errors from GetVersion fail the logon through
            // checkAndThrowAuthServiceLogonError.
            _loggedInAuthService = false;
            // Asynchronous move is reserved
            _authService.GetVersion(processAuthServiceVersion);

            // True only if an authentication result is already held at this point.
            _loggedInAuthService = _lastAuthResult != null;
            return _loggedInAuthService;
        }

        private bool checkAndThrowAuthServiceLogonError(Exception error)
        {
            // Errors fail the logon only while not logged in. Once logged in, they pass on to
            // later checks.
            if (!_loggedInAuthService && error != null)
            {
                fireLogonFailed(error);
                return false;
            }

            return true;
        }

        private bool checkAndNotifyReauthenticationError(Exception exception)
        {
            // With no subscribers, errors never stop processing. A subscriber sets Cancel to stop
            // it.
            if (exception != null && OnReauthenticationError != null)
            {
                var args = new CancelEventArgs();
                OnReauthenticationError(args);

                return !args.Cancel;
            }

            return true;
        }

        /// <summary>
        /// <para>Performs post-processing of GetVersion http request to AuthService.</para>
        /// </summary>
        /// <param name="result">GetVersion request result or null in case there is no result due to exception.</param>
        /// <param name="exception">Exception or null of there is no exception for GetVersion request.</param>
        private void processAuthServiceVersion(Version result, Exception exception)
        {
            if (!checkAndThrowAuthServiceLogonError(exception)) return;

            _authService.Authenticate(GatewayTraderId, UserName, _gwTraderLocation, processAuthenticationResult);
        }

        /// <summary>
        /// <para>Performs post-processing for Authenticate request to AuthService.</para>
        /// </summary>
        /// <param name="result">Authenticate request result or null in case there is no result due to exception.</param>
        /// <param name="exception">Exception or null of there is no exception for Authenticate request.</param>
        private void processAuthenticationResult(AuthenticationResult result, Exception exception)
        {
            // The logon-failure check runs first. When logged in, an error still proceeds unless a
            // reauthentication subscriber cancels.
            if (!checkAndThrowAuthServiceLogonError(exception) || !checkAndNotifyReauthenticationError(exception)) return;

            if (result == null)
            {
                _logger.Warn("AuthenticationResult from last AuthService method call is null. Method results will be ignored.");
                return;
            }

            // Store last successfull result for furhter AuthService calls.
            _lastSuccessfulAuthResult = _lastAuthResult = result;

            // Runs after every successful authentication, reauthentication included.
            performFullBalancing();
        }

        private void performFullBalancing()
        {
            // With zero flags, balancing never configures sessions.
            if (_balancingServiceFlags == 0) return;

            // Once logged in, the async variant is used; during the initial logon, the blocking
            // one.
            if (_loggedInAuthService)
                _authService.BalanceClientAsync(_lastAuthResult.Token.ClientRomNumber, _lastAuthResult.Token.SessionInfo, _balancingServiceFlags, false, suppressAuthServiceErrors, processBalancingResult);
            else
                _authService.BalanceClient(_lastAuthResult.Token.ClientRomNumber, _lastAuthResult.Token.SessionInfo, _balancingServiceFlags, false, suppressAuthServiceErrors, processBalancingResult);
        }

        /// <summary>
        /// <para>Performs post-processing for BalanceClient request to AuthService.</para>
        /// </summary>
        /// <param name="result">Authenticate request result or null in case there is no result due to exception.</param>
        /// <param name="exception">Exception or null of there is no exception for Authenticate request.</param>
        private void processBalancingResult(BalancingResult result, Exception exception)
        {
            if (!checkAndThrowAuthServiceLogonError(exception)) return;

            // No servers, or none available, schedules a retry instead of configuring sessions.
            if (result == null || result.RequestStatus == RequestStatus.NoAvailableDataServers || result.RequestStatus == RequestStatus.NoAvailableMetadataServers || result.Servers.Length == 0)
            {
                // Only one retry is scheduled at a time; later failures wait for it.
                if (!PendingCalls.Contains(_rebalanceCallGuid))
                {
                    // Example: a draw of 42 reruns full balancing after 42 seconds.
                    var serversRequestDelayInSeconds = _randomizer.Next(MIN_REBALANCE_TIMEOUT_IN_SECONDS, MAX_REBALANCE_TIMEOUT_IN_SECONDS);

                    // The retry requests every flagged service type with changeLocation false, and
                    // runs on Synchronizer.Context.
                    PendingCalls.Add(_rebalanceCallGuid, 
                                    new Action(performFullBalancing),
                                    Synchronizer.Context, new object[0], serversRequestDelayInSeconds);
                }

                return;
            }

            configureSessions(result.Servers);
        }

        private void configureSessions(IEnumerable<ServerInfo> servers)
        {
            // 1. Pre-split servers by subsystem.
            var serversSplitted = new Dictionary<ServiceTypes, List<string>>();
            // Example: two DataServer entries and one MetadataServer entry give two lists, of two
            // and one addresses.
            foreach (var server in servers)
            {
                if (!serversSplitted.ContainsKey(server.ServiceType))
                {
                    serversSplitted[server.ServiceType] = new List<string>();
                }

                serversSplitted[server.ServiceType].Add(server.ExternalAddress);
            }

            // 2. Reconfigure only those sessions, where list of servers has returned.
            foreach (var serversType in serversSplitted)
            {
                // Types with no registered configurable session are skipped. Types absent from the
                // response keep their current servers.
                if (serversType.Value.Count > 0 && _configurableSessionsByType.ContainsKey(serversType.Key))
                {
                    _configurableSessionsByType[serversType.Key].Configure(serversType.Value, AuthResult.Token);
                }
            }
        }

        /// <summary>
        /// <para>Process notification on reconfiguring session if it does not respond on time.</para>
        /// </summary>
        /// <param name="sender">An object which sent this notification (should be IConfigurableSession instance).</param>
        /// <param name="args">Event arguments.</param>
        private void processBalancingRequired(object sender, BalancingRequiredEventArgs args)
        {
            // Balancing requests that arrive before any authentication are ignored.
            if (_lastAuthResult == null)
            {
                return;
            }

            // Only service types enabled in the flags are rebalanced; any overlapping bit is
            // enough.
            if ((_balancingServiceFlags & args.ServiceType) != 0)
            {
                if (_loggedInAuthService)
                    _authService.BalanceClientAsync(_lastAuthResult.Token.ClientRomNumber, _lastAuthResult.Token.SessionInfo, args.ServiceType, args.ChangeLocation, suppressAuthServiceErrors, processBalancingResult);
                else
                    _authService.BalanceClient(_lastAuthResult.Token.ClientRomNumber, _lastAuthResult.Token.SessionInfo, args.ServiceType, args.ChangeLocation, suppressAuthServiceErrors, processBalancingResult);
            }
        }

        /// <summary>
        /// <para>Notification on authentification required is received from AuthService.</para>
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private void processNotAuthenticated(object sender, EventArgs args)
        {
            if (_lastAuthResult == null)
            {
                return;
            }

            // Outside a completed logon, the notice fails the logon instead of reauthenticating.
            if (!_loggedInAuthService)
            {
                fireLogonFailed(AuthServiceException.NoROMNumberAvailableError);
                _lastAuthResult = null;
                return;
            }

            // Reuses the held ROM number. The result goes through processAuthenticationResult and
            // so triggers full balancing again.
            _authService.ReauthenticateAsync(GatewayTraderId, UserName, _gwTraderLocation, _lastAuthResult.Token.ClientRomNumber, suppressAuthServiceErrors, processAuthenticationResult);
        }

        /// <summary>
        /// <para>Start system session manager.</para>
        /// </summary>
        public void Start()
        {
            _authService.NotAuthenticated += processNotAuthenticated;

            // Creates balancing service flags based on some conditions.
            // IF '_balancingServiceFlags' value is '0' then the balancing logic is not performed.
            if (!Core.Config.Configuration.IMSOverride)
            {
                // The bits accumulate with OR. A zero result means no balancing at all.
                _balancingServiceFlags |= ServiceTypes.MetadataServer;
            }
            if (!Core.Config.Configuration.DataServerOverride)
            {
                _balancingServiceFlags |= ServiceTypes.DataServer;
            }

            foreach (var session in SessionFactory.GetSessionsList())
            {
                registerSession(session);

                // If more than one session is a gateway session, the last one in the list is kept.
                if (session is IGatewaySession)
                {
                    _gatewaySession = (IGatewaySession)session;
                }
            }

            // The inactivity monitor is optional.
            if (ComponentHome<IInactivityMonitor>.IsComponentConfigured())
            {
                ComponentHome<IInactivityMonitor>.GetComponent().InactivityTimeoutElapsed += processInactivityTimeoutElapsed;
            }
        }

        /// <summary>
        /// <para>Stop system session manager.</para>
        /// </summary>
        public void Stop()
        {
            if (_authService != null)
            {
                _authService.NotAuthenticated -= processNotAuthenticated;
            }

            foreach (var session in _sessions)
            {
                var configurableSession = session as IConfigurableSession;
                if (configurableSession != null)
                {
                    configurableSession.BalancingRequired -= processBalancingRequired;
                }

                session.StateChanged -= sessionStateChanged;
                session.ConnectionFailed -= processConnectionFailed;
            }

            // Clears all registrations, so sessions must be registered again by Start before the
            // next logon.
            _sessions.Clear();
            _connectedSessions.Clear();
            _gatewaySession = null;
            _configurableSessionsByType.Clear();
            _balancingServiceFlags = 0;

            if (ComponentHome<IInactivityMonitor>.IsComponentConfigured())
            {
                ComponentHome<IInactivityMonitor>.GetComponent().InactivityTimeoutElapsed -= processInactivityTimeoutElapsed;
            }
        }

        #endregion

        #region AuthService public methods
        /// <summary>
        /// <para>Logoff from authentication service.</para>
        /// </summary>
        public void LogoffFromAuthService()
        {
            // Sends the logout first, then marks the service as logged out.
            logoffFromAuthServiceAndClearAuthResult();
            _loggedInAuthService = false;
        }

        /// <summary>
        /// <para>Call logoff for authentication servers.</para>
        /// </summary>
        private void logoffFromAuthServiceAndClearAuthResult()
        {
            // Only a held result is logged out, and only once, since it is cleared right after.
            // The last successful result is kept.
            if (_lastAuthResult != null)
            {
                _authService.LogoutAsync(_lastAuthResult.Token.ClientRomNumber, _lastAuthResult.Token.SessionInfo);
                _lastAuthResult = null;
            }
        }
        #endregion

        #region ReconnectionSetting

        /// <summary>
        /// Gets or sets the client ID. The value of the property is passed to Unicaster for using it in ClientSetting message
        /// for establishing a connection to the backend.
        /// </summary>
        public string ClientId { get; set; }


        #endregion

        #region ISessionManager

        /// <summary>
        /// <para>Sets URLs to use for Web service connection.</para>
        /// </summary>
        /// <param name="urls">List of URLs to use for Web service connection.</param>
        /// <param name="demoUrls">List of URLs to use for Web service connection in demo mode.</param>
        public void SetSCWebService(ICollection<string> urls, ICollection<string> demoUrls)
        {
            ComponentHome<ISCWebService>.GetComponent().Configure(urls, demoUrls);
        }
        #endregion

        #region commonInit
        /// <summary>
        /// Overrides balancing logic to use only a login server provided by Web Service
        /// </summary>
        /// <param name="info">Login information with gateway servers</param>
        private static TargetConfiguration[] getGatewayServiceList(TraderLoginInfo2 info)
        {
            var gatewayServerList = info.GatewayServers;
            var gatewayService = info.GatewayService;

            // The gateway server list wins. The single GatewayService is used only when the list
            // is null or empty.
            if (gatewayServerList != null && gatewayServerList.Length > 0)
            {
                var gatewayInfoList = new TargetConfiguration[gatewayServerList.Length];

                for (int i = 0; i < gatewayServerList.Length; i++)
                {
                    gatewayInfoList[i] = convertServiceInfoToAddress(gatewayServerList[i]);
                }

                return gatewayInfoList;
            }

            return new[] { convertServiceInfoToAddress(gatewayService) };
        }
        #endregion

        #region privateMethods

        private static bool isApplicationUpdatesRequired(UpdateInfo updateInfo)
        {
            // Skip-upgrade, a missing delivery specification or one without gateway upgrade
            // support means an update is never required.
            if (Core.Config.Configuration.SkipAutoUpgrade || !ComponentHome<IDeliverySpecification>.IsComponentConfigured() || !ComponentHome<IDeliverySpecification>.GetComponent().IsGatewayUpgradeSupported())
            {
                return false;
            }

            return updateInfo.Status == UpdateStatus.Required;
        }

        /// <summary>
        /// Convert protocol buffer message of service information to Gateway chanel format
        /// </summary>
        /// <param name="service">Service information in protocol buffer format</param>
        /// <returns>Service information in gateway channel format</returns>
        private static TargetConfiguration convertServiceInfoToAddress(ServiceInfo service)
        {
            // TargetSubsystem is parsed with the current culture; a non-numeric value throws
            // FormatException.
            return new TargetConfiguration(service.Address, service.Port, int.Parse(service.TargetSubsystem), service.IsCompressed, service.IsEncrypted);
        }
        #endregion
    }
}
