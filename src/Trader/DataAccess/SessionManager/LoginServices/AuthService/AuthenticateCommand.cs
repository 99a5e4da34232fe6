/*
 * Authentication command that captures the trader's identity and client info. It calls the proxy's
 * Authenticate on the URL chosen by the base failover loop. On completion it maps the outcome to
 * an AuthServiceException or null. A successful result is checked and handed to the proxy holder
 * before the caller's callback receives the result and the mapped error.
 */
using System;
using QUAREVIA.Trader.Core.AsyncCommand;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
    internal sealed class AuthenticateCommand : AuthServiceAsyncCommand<AuthenticationResult>
    {
        private readonly int _gwTraderId;
        private readonly string _gwTraderName;
        private readonly string _gwLocationName;
        private readonly string _clientInfo;
        private readonly AuthenticateCallback _callback;
        private readonly IAuthServiceProxyHolder _proxyHolder;

        /// <summary>
        /// The fixed command name passed to the base is used in log lines and in the cancellation
        /// message.
        /// </summary>
        public AuthenticateCommand(int gwTraderId, string gwTraderName, string gwLocationName, AuthenticateCallback callback, IAuthServiceProxyHolder proxyHolder, string clientInfo)
            : base(proxyHolder.ProxyExecutionStrategy, "AuthenticateCqgtExt")
        {
            _gwTraderId = gwTraderId;
            _gwTraderName = gwTraderName;
            _gwLocationName = gwLocationName;
            _callback = callback;
            _proxyHolder = proxyHolder;
            _clientInfo = clientInfo;
        }

        protected override AuthenticationResult ExecuteWebMethod()
        {
            AuthServiceErrorLoggingUtility.LogWebMethodCall(String.Format("{0}({1},{2},{3},{4})", CommandName, _gwTraderName, _gwLocationName, _gwTraderId, _clientInfo), ExecutionUrl);
            return ComponentHome<IAuthServiceProxy>.GetComponent().Authenticate(_gwTraderId, _gwTraderName, _gwLocationName, _clientInfo);
        }

        protected override void ProcessCommandResult(CommandCompletedEventArgs args)
        {
            RequestStatus? nullableRequestStatus = null;
            if (args.CommandResult != null)
            {
                nullableRequestStatus = args.CommandResult.RequestStatus;
            }
            AuthServiceErrorLoggingUtility.LogRequestStatus(CommandName, ExecutionUrl, nullableRequestStatus);

            // suppressRaising is true, so errors are not reported as abnormal states here but are
            // passed to the callback instead.
            var exceptionParam = AuthServiceErrorLoggingUtility.CheckWebServiceExceptionAndRequestStatus(
                args.Error, nullableRequestStatus, true, ExecutionUrl);

            if (nullableRequestStatus == RequestStatus.Success)
            {
                AuthServiceErrorLoggingUtility.CheckAndLogAuthenticationResult(CommandName, ExecutionUrl, args.CommandResult);
                _proxyHolder.ProcessNewAuthenticationResult(args.CommandResult);
            }
            // Runs for every non-cancelled completion. The result may be null, and the error is
            // null for Success, NotAuthenticated or AlreadyLoggedIn.
            _callback(args.CommandResult, exceptionParam);
        }
    }
}
