/*
 * Runs the gateway logon and logoff handshake for one session on top of BaseLoginModule. Logon
 * sends a logon-init message with the user name, client id, a hashed machine fingerprint and the
 * OS name. processLogonAckMessage then routes each server reply: password and trader-agreement
 * requests go through the authentication manager and lead to a further logon message, while
 * LogonResult chunks are collected into one account list until the last chunk arrives. Each step
 * that waits for a reply registers a timeout pending call under _logonCallbackGuid, and the reply
 * removes it. Failures become a login failure before the first logon, or a forced logoff on the
 * session once logged in. Logoff finishes on whichever comes first: the logoff ack or the logoff
 * timeout.
 */
using System;
using System.Collections.Generic;
using System.Security;

using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;

using QUAREVIA.Trader.DataAccess.Gateway.GatewayAuthentificationManager;
using QUAREVIA.Trader.DataAccess.SessionManager;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;
using QUAREVIA.Trader.DataAccess.SessionManager.Session.LoginModule;
using QUAREVIA.Trader.DataAccess.Utility;


using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.DataAccess.Gateway
{
    internal sealed class GatewayLoginModule : BaseLoginModule
    {
        /// <summary>
        /// Marks _session.SessionId as having no server-assigned id; Logon and Reset set it, and
        /// IsSessionInitialized compares against it.
        /// </summary>
        private const int NOT_INITIALIZED_SESSION_ID = -1;
        /// <summary>
        /// Timeouts in seconds, passed to PendingCalls.Add for the logon steps and for the logoff
        /// ack.
        /// </summary>
        private const int LOGON_TIMEOUT_SECS = 100;
        private const int LOGOFF_TIMEOUT_SECS = 5;

        /// <summary>
        /// Separate keys let the logon timeout and the logoff timeout be removed independently; the
        /// logon key is reused for every step of the handshake.
        /// </summary>
        private readonly Guid _logonCallbackGuid = Guid.NewGuid();
        private readonly Guid _logoffCallbackGuid = Guid.NewGuid();
        private readonly GatewaySessionImpl _session;
        private readonly GatewayAuthenticationHelper _authenticationHelper = new GatewayAuthenticationHelper();

        /// <summary>
        /// Logon sets it back to null, so accounts from an earlier handshake do not leak into a
        /// relogon; LogonResult chunks are appended here.
        /// </summary>
        private List<AccountData> _logonAckMessageAccounts; // Not null after first LogonAck
        /// <summary>
        /// Set by processForcedLogoff; ProceedWithLogon and PasswordChangeCallbackImpl.Discard
        /// check it so they stop once a forced logoff has arrived.
        /// </summary>
        private bool _isForcedLogoffRecieved;

        private readonly ILogger _logger;
        private readonly IGatewayAuthentificationManager _authentificationManager;
        private readonly ISessionManager _sessionManager;
        private readonly ApplicationSettings _applicationSettings;

        /// <summary>
        /// Subscribes to unexpected logon results for the module's whole lifetime; the
        /// ApplicationSettings instance supplies the ApplicationId mixed into the fingerprint.
        /// </summary>
        public GatewayLoginModule(GatewaySessionImpl session, ILogger logger, IPathProvider pathProvider, IGatewayAuthentificationManager authentificationManager, ISessionManager sessionManager)
            : base(session)
        {
            _logger = logger;
            _authentificationManager = authentificationManager;
            _sessionManager = sessionManager;

            _session = session;
            _session.UnexpectedLogonResult += handleUnexpectedLogonResult;

            _applicationSettings = new ApplicationSettings(pathProvider, logger);
        }

        #region LoginModule
        /// <summary>
        /// Clears the per-handshake state before sending anything; the forced-logoff handler added
        /// here is removed again in ProceedWithLogon.
        /// </summary>
        public override void Logon()
        {
            _session.SessionId = NOT_INITIALIZED_SESSION_ID;
            _session.ForcedLogoffEvent += processForcedLogoff;
            _logonAckMessageAccounts = null;
            _isForcedLogoffRecieved = false;

            logonInit();
        }

        /// <summary>
        /// Before logon completes, a forced logoff is turned into a login failure; after that, only
        /// the flag is recorded.
        /// </summary>
        private void processForcedLogoff(QUAREVIALocalizableException exception)
        {
            _isForcedLogoffRecieved = true;
            if (!IsLoggedIn)
            {
                NotifyLoginFailed(exception);
            }
        }

        /// <inheritdoc/>
        public override void Reset()
        {
            // Dropping both pending calls stops a late timeout from firing after reset; the
            // sentinel session id makes NotifyLoginFailed skip sending a logoff.
            if (PendingCalls.Contains(_logonCallbackGuid))
            {
                PendingCalls.Remove(_logonCallbackGuid);
            }
            if (PendingCalls.Contains(_logoffCallbackGuid))
            {
                PendingCalls.Remove(_logoffCallbackGuid);
            }
            _session.SessionId = NOT_INITIALIZED_SESSION_ID;
        }

        /// <summary>
        /// If the server has already assigned a session id, a logoff is sent with no ack callback
        /// before the base class reports the failure.
        /// </summary>
        protected override void NotifyLoginFailed(Exception exception)
        {
            if (IsSessionInitialized(_session.SessionId))
            {
                _session.SendLogoffMessage(null);
            }
            base.NotifyLoginFailed(exception);
        }

        public override void Logoff()
        {
            // With no connection, completion happens at once; with a connection but no session id,
            // this method sends nothing.
            base.Logoff();
            if (!_session.ConnectionAvailable)
            {
                // session was not pointed to any location - just reset and inform
                completeLogoff();
                return;
            }
            if (IsSessionInitialized(_session.SessionId))
            {
                // completeLogoff is registered as the timeout action, so logoff still finishes if
                // no ack arrives within LOGOFF_TIMEOUT_SECS.
                PendingCalls.Add(_logoffCallbackGuid, completeLogoff, Synchronizer.Context, new object[0], LOGOFF_TIMEOUT_SECS);
                _session.SendLogoffMessage(logOffAck);
            }
        }

        public static bool IsSessionInitialized(int sessionId)
        {
            return sessionId != NOT_INITIALIZED_SESSION_ID;
        }
        #endregion LoginModule

        private void logonInit()
        {
            LogonMessage message = LogonMessage.CreateLogonInit(_sessionManager.UserName, _sessionManager.ClientId, getFingerprint(), SystemManagementUtility.GetOperationSystemName());

            // An already logged-in module is doing a relogon, and the session is told before the
            // new handshake starts.
            if (IsLoggedIn)
            {
                _session.NotifyReLoginStarted();
            }

            // Registered before sending, so the reply handler can always find and remove the
            // pending call.
            addTimeoutPendingCall();
            _session.SendLogonMessage(message, processLogonAckMessage);
        }

        private string getFingerprint()
        {
            // Null hardware values count as empty strings; if every query returns null, the hash
            // is taken over the ApplicationId alone.
            string baseString =
                (SystemManagementUtility.GetSystemEnclosureManufacturer() ?? string.Empty) +
                (SystemManagementUtility.GetSystemEnclosure_SKU() ?? string.Empty) +
                (SystemManagementUtility.GetSystemEnclosureSerialNumber() ?? string.Empty) +
                (SystemManagementUtility.GetBIOSManufacturer() ?? string.Empty) +
                (SystemManagementUtility.GetBIOSSMBIOSBIOSVersion() ?? string.Empty) +
                (SystemManagementUtility.GetBIOSSMBIOSMajorVersion() ?? string.Empty) +
                (SystemManagementUtility.GetBIOSSMBIOSMinorVersion() ?? string.Empty);

            // An ApplicationId is generated on first use and assigned to the settings, so later
            // fingerprints reuse the same prefix.
            if (string.IsNullOrEmpty(_applicationSettings.ApplicationId))
            {
                _applicationSettings.ApplicationId = Guid.NewGuid().ToString();
            }

            return CryptographyUtil.GetMD5Hash(_applicationSettings.ApplicationId + baseString);
        }

        /// <summary>
        /// Receives the user's answers to text password prompts from the authentication manager and
        /// continues the handshake with them.
        /// </summary>
        private void processTextPasswordsProvided(ResponsePasswordInfo[] passphrase)
        {
            _authenticationHelper.SetTextPasswordResponse(passphrase);
            sendLogonPasswordResponses();
        }

        private void processTraderAgreementAcceptance(bool accepted)
        {
            // Only acceptance arms a new timeout; the abort sent on decline still routes any reply
            // to processLogonAckMessage.
            if (accepted)
            {
                addTimeoutPendingCall();
                _session.SendLogonMessage(LogonMessage.CreateTraderAgreementAcceptance(), processLogonAckMessage);
            }
            else
            {
                _session.SendLogonMessage(LogonMessage.CreateLogonAbort("Trader agreement is declined."), processLogonAckMessage);
            }
        }

        private void sendLogonPasswordResponses()
        {
            LogonMessage responseMessage;
            bool success = _authenticationHelper.GetResponses(out responseMessage);

            // When GetResponses fails, its message is still sent, with a no-op callback, and the
            // logon is ended as protocol-unsupported.
            if (!success)
            {
                _session.SendLogonMessage(responseMessage, x => { });
                onLogonProcedureException(GatewayLogonAckException.CreateLogonProtocolUnsupported());
                return;
            }
            addTimeoutPendingCall();
            _session.SendLogonMessage(responseMessage, processLogonAckMessage);
        }

        private void processLogonAckMessage(GatewayResponseMessage message)
        {
            // The callback is only given to logon sends, so the reply is cast directly to
            // LogonAckMessage.
            var logonAckMessage = (LogonAckMessage)message;

            if (_logonAckMessageAccounts == null)
            {
                _logonAckMessageAccounts = new List<AccountData>();
            }

            switch (logonAckMessage.MessageType)
            {
                case LogonServerTypes.PasswordRequest:
                    removeTimeoutPendingCall();
                    handleLogonPasswordRequest(logonAckMessage);
                    break;

                case LogonServerTypes.TraderAgreementRequest:
                    removeTimeoutPendingCall();
                    handleTraderAgreementRequest(logonAckMessage);
                    break;

                // The timeout stays armed until the last chunk. For example, chunks holding 2, 3
                // and 1 accounts give a list of 6, and the timeout is removed only on the third.
                case LogonServerTypes.LogonResult:
                    _logonAckMessageAccounts.AddRange(logonAckMessage.Accounts);
                    if (logonAckMessage.IsLastChunk)
                    {
                        removeTimeoutPendingCall();
                        handleLogonResult(logonAckMessage);
                    }
                    break;

                default:
                    // Any other message type aborts the handshake on the server side and fails it
                    // locally.
                    removeTimeoutPendingCall();

                    LogonMessage logonAbortMessage = LogonMessage.CreateLogonAbort("client not yet supports this type of LOGONSERVER message");
                    _session.SendLogonMessage(logonAbortMessage, x => { });
                    onLogonProcedureException(GatewayLogonAckException.CreateLogonProtocolUnsupported());
                    break;
            }
        }

        private void handleLogonPasswordRequest(LogonAckMessage logonAckMessage)
        {
            GatewayPasswordRequest[] requests = logonAckMessage.PasswordRequest;
            LogonMessage responseMessage;
            // BadImageFormatException from AcceptRequests is turned into an abort naming the
            // x32/x64 library mismatch, followed by the same protocol-unsupported failure.
            try 
            {
                bool success = _authenticationHelper.AcceptRequests(requests, out responseMessage);

                if (!success)
                {
                    _session.SendLogonMessage(responseMessage, x => { });
                    onLogonProcedureException(GatewayLogonAckException.CreateLogonProtocolUnsupported());
                    return;
                }
            }
            catch (System.BadImageFormatException ex)
            {
                responseMessage = LogonMessage.CreateLogonAbort("Client installed incorrect lib version (x32/x64)" + ex.Message);
                _session.SendLogonMessage(responseMessage, x => { });
                onLogonProcedureException(GatewayLogonAckException.CreateLogonProtocolUnsupported());
                return;

            }

            // The static password comes from the session manager without asking the user.
            if (_authenticationHelper.StaticPasswordRequested)
            {
                _authenticationHelper.SetStaticPassword(_sessionManager.Password);
            }
            // Text passwords are requested asynchronously; no logon timeout is armed while the
            // user answers, because processLogonAckMessage removed it before calling here.
            if (_authenticationHelper.TextPasswordsRequested)
            {
                _authentificationManager.RequestTextPasswords(_authenticationHelper.GetTextRequests(), processTextPasswordsProvided);
            }
            else
            {
                sendLogonPasswordResponses();
            }
        }

        private void handleTraderAgreementRequest(LogonAckMessage logonAckMessage)
        {
            GatewayTraderAgreementRequest request = logonAckMessage.TraderAgreementRequest;
            // The agreement URL is shown through the authentication manager, whose answer arrives
            // in processTraderAgreementAcceptance.
            _authentificationManager.RequestTraderAgreementAcceptance(request.Url, processTraderAgreementAcceptance);
        }

        private void handleLogonResult(LogonAckMessage logonAckMessage)
        {
            // Both success statuses store the session identifiers first, so that a later failure
            // can send a logoff for this session id.
            if (logonAckMessage.Status == GatewayLogonStatus.GatewayLogonSuccess ||
                logonAckMessage.Status == GatewayLogonStatus.LogonSuccessInHoldMode)
            {
                _session.SessionId = logonAckMessage.SessionId;
                _session.SessionToken = logonAckMessage.SessionToken;
                _session.LocationId = logonAckMessage.LocationId;
                _session.GatewayTraderId = logonAckMessage.TraderId;
                _session.InactivityTimeout = logonAckMessage.InactivityTimeout;

                // Hold mode does not finish logon here; the outcome is decided by
                // PasswordChangeCallbackImpl.
                if (logonAckMessage.Status == GatewayLogonStatus.LogonSuccessInHoldMode)
                {
                    _authentificationManager.RequestPasswordChange(new PasswordChangeCallbackImpl(this));
                }
                else if (IsLoggedIn)
                {
                    successfullGatewayRelogon();
                }
                else
                {
                    successfullGatewayLogon();
                }
            }
            else
            {
                failedLoginToGateway(logonAckMessage);
            }
        }

        /// <summary>
        /// Cancels any authentication prompts still open before failing, so the user is not left
        /// answering a dead handshake.
        /// </summary>
        private void handleUnexpectedLogonResult(LogonAckMessage logonAckMessage)
        {
            _authentificationManager.CancelAll();
            failedLoginToGateway(logonAckMessage);
        }

        private void addTimeoutPendingCall()
        {
            // Each logon step registers handleLogonAckTimeout under the same key with
            // LOGON_TIMEOUT_SECS.
            PendingCalls.Add(_logonCallbackGuid, handleLogonAckTimeout, Synchronizer.Context, new object[0], LOGON_TIMEOUT_SECS);
        }

        private void removeTimeoutPendingCall()
        {
            if (PendingCalls.Contains(_logonCallbackGuid))
            {
                PendingCalls.Remove(_logonCallbackGuid);
            }
        }

        private void handleLogonAckTimeout()
        {
            // Goes straight to NotifyLoginFailed instead of onLogonProcedureException, so a
            // timeout during relogon does not raise a forced logoff.
            NotifyLoginFailed(QUAREVIATimeoutException.CreateGatewayLogonTimeoutException());
        }


        /// <summary>
        /// A relogon republishes the accounts, if any, and completes immediately; an empty list is
        /// not treated as an error here.
        /// </summary>
        private void successfullGatewayRelogon()
        {
            if (_logonAckMessageAccounts != null)
            {
                _session.OnAccountsListReceived(_logonAckMessageAccounts.ToArray());
            }
            NotifyLogonCompleted();
        }

        private void failedLoginToGateway(LogonAckMessage message)
        {
            // A null message means no usable ack; it is logged with a fixed reason and mapped to
            // NoLogonAckMessageException.
            string reason = (message == null) ? "Unexpected error message from Server" : message.FailureMessage;

            _logger.Error("GatewayLoginModule got Logon error: " + reason);

            QUAREVIALocalizableException loginFailureException;
            if (message == null)
            {
                loginFailureException = new NoLogonAckMessageException();
            }
            else
            {
                loginFailureException = new GatewayLogonAckException(message);
            }

            onLogonProcedureException(loginFailureException);
        }

        private void successfullGatewayLogon()
        {
            // A first logon with no accounts fails; otherwise the accounts go to the session, and
            // completion is left to ProceedWithLogon.
            if (_logonAckMessageAccounts == null || _logonAckMessageAccounts.Count == 0)
            {
                NotifyLoginFailed(new NoAccountsForUserException());
            }
            else
            {
                _session.OnAccountsListReceived(_logonAckMessageAccounts.ToArray());
            }
        }

        internal void ProceedWithLogon(bool isSussessfull)
        {
            // Ignored once logged in or without a connection, in which case the forced-logoff
            // handler also stays subscribed.
            if (IsLoggedIn || !_session.ConnectionAvailable)
            {
                return;
            }

            _session.ForcedLogoffEvent -= processForcedLogoff;

            // Returns without notifying when the session reports IsConnected or a forced logoff
            // has already been handled.
            if (_session.IsConnected || _isForcedLogoffRecieved)
            {
                return;
            }

            
            // The flag decides between completing the logon and failing it with
            // NoTradingInterfacesEnabledException.
            if (!isSussessfull)
            {
                NotifyLoginFailed(new NoTradingInterfacesEnabledException());
            }
            else
            {
                NotifyLogonCompleted();
            }
        }

        /// <summary>
        /// Routes handshake errors by phase: a login failure during the first logon, a forced
        /// logoff on the session during relogon.
        /// </summary>
        private void onLogonProcedureException(QUAREVIALocalizableException exception)
        {
            if (!IsLoggedIn)
            {
                NotifyLoginFailed(exception);
            }
            else
            {
                _session.FireForcedLogoff(exception);
            }
        }

        #region Logoff
        private void logOffAck(GatewayResponseMessage message)
        {
            // Whichever of the ack or the timeout takes the pending call first completes the
            // logoff; the other finds it gone and stops.
            if (PendingCalls.Contains(_logoffCallbackGuid))
            {
                PendingCalls.Remove(_logoffCallbackGuid);
            }
            else
            {
                // Logoff timed out
                return;
            }
            completeLogoff();
        }

        private void completeLogoff()
        {
            // Outside the LoggingOff state it only logs, and skips Reset and the logoff
            // notification.
            if (_session.State != LogicalSessionStates.LoggingOff)
            {
                _logger.Error("GatewayLoginModule: Unexpected state on logoff process completion. " + _session.State);
                return;
            }
            Reset();
            NotifyLogoffCompleted();
        }
        #endregion Logoff

        #region GatewaySessionImpl's properties

        /// <summary>
        /// Returns a copy of the collected accounts, or null before the first logon ack of the
        /// current handshake.
        /// </summary>
        internal AccountData[] RecievedAccountsList
        {
            get 
            {
                if (_logonAckMessageAccounts == null)
                {
                    return null;
                }
                return _logonAckMessageAccounts.ToArray(); 
            }
        }
        #endregion GatewaySessionImpl's properties

        /// <summary>
        /// Passed to the authentication manager in hold mode; its password change result, or a
        /// discard, decides how that logon ends.
        /// </summary>
        private class PasswordChangeCallbackImpl : IPasswordChangeCallback
        {
            private readonly GatewayLoginModule _gatewayLoginModule;
            private Action<PasswordChangeResults> _passwordChangeProviderCallback;

            public PasswordChangeCallbackImpl(GatewayLoginModule gatewayLoginModule)
            {
                _gatewayLoginModule = gatewayLoginModule;
            }

            /// <summary>
            /// Stores the caller's callback, and sends the change request only while the session
            /// has a connection.
            /// </summary>
            public void ChangePassword(SecureString oldPassword, SecureString newPassword, Action<PasswordChangeResults> callback)
            {
                QUAREVIAUtils.VerifyArgumentNotNull(callback, "callback");

                _passwordChangeProviderCallback = callback;

                if (_gatewayLoginModule._session.ConnectionAvailable)
                {
                    _gatewayLoginModule._session.ChangePassword(oldPassword, newPassword, handleChangePasswordResults);
                }
            }

            /// <summary>
            /// The provider is told the result first; a successful change then still ends the
            /// current logon through onLogonProcedureException with
            /// PasswordChangeCompleteException.
            /// </summary>
            private void handleChangePasswordResults(PasswordChangeResults message)
            {
                _passwordChangeProviderCallback(message);

                if (!message.Success)
                {
                    return;
                }

                _gatewayLoginModule.onLogonProcedureException(new PasswordChangeCompleteException());
            }

            /// <summary>
            /// Does nothing after a forced logoff; otherwise it raises a forced logoff when logged
            /// in, or a login failure during the first logon.
            /// </summary>
            public void Discard()
            {
                if (_gatewayLoginModule._isForcedLogoffRecieved)
                {
                    return;
                }

                if (_gatewayLoginModule.IsLoggedIn)
                {
                    _gatewayLoginModule._session.FireForcedLogoff(new PasswordChangeCanceledOnFailoverException());
                }
                else
                {
                    _gatewayLoginModule.NotifyLoginFailed(new PasswordChangeCanceledOnLogonException());
                }
            }
        }

    }
}
