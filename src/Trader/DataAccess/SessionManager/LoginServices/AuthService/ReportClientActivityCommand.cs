/*
 * Sends a ReportClientActivity request for a session and hands the returned status to the proxy
 * holder. The holder arms the next report on Success, and handles NotAuthenticated or
 * AlreadyLoggedIn as a lost session.
 */
using System.Runtime.InteropServices;
using QUAREVIA.Trader.Core.ComponentFramework;
using RequestStatus = QUAREVIA.Trader.DataAccess.AuthServiceWebReference.RequestStatus;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{ 
	[StructLayout(LayoutKind.Auto)]
	internal sealed class ReportClientActivityCommand : AuthServiceAsyncCommand<RequestStatus>
	{
		private readonly uint _clientROMNumber;
		private readonly byte[] _sessionInfo;
		private readonly IAuthServiceProxyHolder _proxyHolder;

		public ReportClientActivityCommand(uint clientROMNumber, byte[] sessionInfo, 
			IAuthServiceProxyHolder proxyHolder) : base(proxyHolder.ProxyExecutionStrategy, "ReportClientActivity")
		{	
            _clientROMNumber = clientROMNumber;
			_sessionInfo = sessionInfo;
			_proxyHolder = proxyHolder;
		}

		protected override RequestStatus ExecuteWebMethod()
		{
			AuthServiceErrorLoggingUtility.LogWebMethodCall(string.Format("{0}({1},*****)", CommandName, _clientROMNumber), ExecutionUrl);
			return ComponentHome<IAuthServiceProxy>.GetComponent().ReportClientActivity(_clientROMNumber, _sessionInfo);
		}

        protected override void ProcessCommandResult(CommandCompletedEventArgs args)
		{
			AuthServiceErrorLoggingUtility.LogRequestStatus(CommandName, ExecutionUrl, args.CommandResult);

			// Errors are checked with suppression off, but the critical-error result is discarded
			// because nothing here takes a callback.
			AuthServiceErrorLoggingUtility.CheckWebServiceExceptionAndRequestStatus(args.Error, args.CommandResult, false, ExecutionUrl);

			// This call decides whether activity reporting continues, because only Success arms
			// the timer again.
			_proxyHolder.ProcessReportingRequestStatus(args.CommandResult);
		}
	}
}
