/*
 * Sends the auth service LogOut for a session, making a single attempt at the current URL in place
 * of the base command execution. ExecuteAsync then waits up to five seconds for that attempt to
 * finish, so the logout has a chance to go out before the caller continues.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using RequestStatus = QUAREVIA.Trader.DataAccess.AuthServiceWebReference.RequestStatus;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
	[StructLayout(LayoutKind.Auto)]
	internal sealed class LogoutCommand : AuthServiceAsyncCommand<RequestStatus>
	{
		private static readonly TimeSpan TIMEOUT = TimeSpan.FromSeconds(5);

		private readonly uint _clientROMNumber;
		private readonly byte[] _sessionInfo;
		private readonly IAuthServiceProxyHolder _proxyHolder;
		private readonly ManualResetEvent _executedEvt = new ManualResetEvent(false);

		public LogoutCommand(uint clientROMNumber, byte[] sessionInfo, IAuthServiceProxyHolder proxyHolder) : base(proxyHolder.ProxyExecutionStrategy, "LogOut")
		{
			_clientROMNumber = clientROMNumber;
			_sessionInfo = sessionInfo;
			_proxyHolder = proxyHolder;
		}

		public override void ExecuteAsync()
		{
			base.ExecuteAsync();
			// WaitOne returns when the finally block signals, or when five seconds pass, whichever
			// comes first; its result is ignored.
			_executedEvt.WaitOne(TIMEOUT, false);
		}

		protected override RequestStatus ExecuteWebMethod()
		{
			AuthServiceErrorLoggingUtility.LogWebMethodCall(String.Format("{0}({1},*****)", CommandName, _clientROMNumber), ExecutionUrl);
			return ComponentHome<IAuthServiceProxy>.GetComponent().LogOut(_clientROMNumber, _sessionInfo);
		}

		protected override RequestStatus ExecuteCommand()
		{
			var strategy = _proxyHolder.ProxyExecutionStrategy;
			var component = ComponentHome<IAuthServiceProxy>.GetComponent();
			// Holds the shared proxy component's monitor across reading the URL and calling
			// LogOut.
			lock (component)
			{
				try
				{
					ExecutionUrl = strategy.CurrentUrl;

					return ExecuteWebMethod();
				}
				catch (Exception e)
				{
					// The failure is logged as attempt 1 and rethrown, so it propagates out of
					// ExecuteCommand.
					AuthServiceErrorLoggingUtility.HandleCommandExecutionException(e, strategy.CurrentUrl, 1, this);
					throw;
				}
				finally
				{
					// Signalling in finally releases the waiting ExecuteAsync on success and on
					// failure alike.
					_executedEvt.Set();
				}
			}
		}

		protected override void ProcessCommandResult(CommandCompletedEventArgs args)
		{			
			AuthServiceErrorLoggingUtility.LogRequestStatus(CommandName, ExecutionUrl, args.CommandResult);
		}
	}
}
