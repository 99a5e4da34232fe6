/*
 * Calls the auth service's ReauthenticateCqgt with the trader, location, previous ROM number and
 * client info, and reports the outcome through an AuthenticateCallback. On Success the result is
 * checked and logged, then handed to the proxy holder, which marks the session logged in and
 * starts activity reporting. The callback runs in every case with the result and critical error.
 * Unlike BalanceClientCommand, this command does not consult the not-authenticated check.
 */
using System.Runtime.InteropServices;
using QUAREVIA.Trader.Core.ComponentFramework;
using RequestStatus = QUAREVIA.Trader.DataAccess.AuthServiceWebReference.RequestStatus;
using AuthenticationResult = QUAREVIA.Trader.DataAccess.AuthServiceWebReference.AuthenticationResult;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
	[StructLayout(LayoutKind.Auto)]
	internal sealed class ReauthenticateCommand : AuthServiceAsyncCommand<AuthenticationResult>
	{
		private readonly int _gwTraderId;
		private readonly string _gwTraderName;
		private readonly string _gwLocationName;
		private readonly uint _previousROMNumber;
		private readonly AuthenticateCallback _callback;
		private readonly bool _suppressException;
		private readonly string _clientInfo;
		private readonly IAuthServiceProxyHolder _proxyHolder;
		
		public ReauthenticateCommand(int gwTraderId, string gwTraderName, string gwLocationName, uint previousROMNumber, bool suppressException, AuthenticateCallback callback, IAuthServiceProxyHolder proxyHolder, string clientInfo) : base(proxyHolder.ProxyExecutionStrategy, "ReauthenticateCqgtExt")
		{
			_gwTraderId = gwTraderId;
			_gwTraderName = gwTraderName;
			_gwLocationName = gwLocationName;
			_previousROMNumber = previousROMNumber;
			_suppressException = suppressException;
			_callback = callback;
			_proxyHolder = proxyHolder;
			_clientInfo = clientInfo;
		}

		protected override AuthenticationResult ExecuteWebMethod()
		{
            // Unlike the other commands here, this log line writes every argument in clear,
            // including the client info.
            AuthServiceErrorLoggingUtility.LogWebMethodCall(string.Format("{0}({1},{2},{3},{4},{5})", CommandName, _gwTraderName, _gwLocationName, _gwTraderId, _previousROMNumber, _clientInfo), ExecutionUrl);
			return ComponentHome<IAuthServiceProxy>.GetComponent().ReauthenticateCqgt(_gwTraderId, _gwTraderName, _gwLocationName, _previousROMNumber, _clientInfo);
		}

		protected override void ProcessCommandResult(CommandCompletedEventArgs args)
		{
			RequestStatus? requestStatus = null;
			if (args.CommandResult != null)
			{
				requestStatus = args.CommandResult.RequestStatus;
			}
			
			AuthServiceErrorLoggingUtility.LogRequestStatus(CommandName, ExecutionUrl, requestStatus);

			// The caller's suppress flag goes straight to the error check, with no rewriting of
			// the status.
			var criticalError = AuthServiceErrorLoggingUtility.CheckWebServiceExceptionAndRequestStatus(args.Error, requestStatus, _suppressException, ExecutionUrl);
			if (requestStatus == RequestStatus.Success)
			{
                AuthServiceErrorLoggingUtility.CheckAndLogAuthenticationResult(CommandName, ExecutionUrl, args.CommandResult);

				// Storing the result here arms the activity-report timer before the callback runs.
				_proxyHolder.ProcessNewAuthenticationResult(args.CommandResult);
			}

			_callback(args.CommandResult, criticalError);
		}
	}
}
