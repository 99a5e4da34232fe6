/*
 * Fetches the auth service's version string and passes it to a VersionCallback as a Version. A
 * transport error yields a null version plus the critical error, with exceptions suppressed.
 */
using System;
using QUAREVIA.Trader.Core.AsyncCommand;
using QUAREVIA.Trader.Core.ComponentFramework;
using RequestStatus = QUAREVIA.Trader.DataAccess.AuthServiceWebReference.RequestStatus;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
	internal sealed class GetVersionCommand : AuthServiceAsyncCommand<string>
	{
		private readonly VersionCallback _versionCallback;
		private readonly Version _currentVersion;

		public GetVersionCommand(Version currentVersion, VersionCallback callback, 
			IAuthServiceProxyHolder proxyHolder) : base(proxyHolder.ProxyExecutionStrategy, "GetVersion")
		{	
			_versionCallback = callback;
			_currentVersion = currentVersion;
		}

		protected override string ExecuteWebMethod()
		{
			AuthServiceErrorLoggingUtility.LogWebMethodCall(CommandName, ExecutionUrl);
			return ComponentHome<IAuthServiceProxy>.GetComponent().GetVersion();
		}

		protected override void ProcessCommandResult(CommandCompletedEventArgs args)
		{
			AuthServiceErrorLoggingUtility.LogInfo("{0} method at {1} returned {2}", CommandName, ExecutionUrl, args.CommandResult);

			if (args.Error == null)
			{
				// Error is null on this path, so the callback gets the parsed version, which is
				// null if parsing failed, and no error.
				_versionCallback(checkAndConvertAuthServiceVersion(args.CommandResult), args.Error);
				return;
			}

			// On a transport failure no parsing is attempted; the suppress flag passed here is
			// true.
			_versionCallback(null,
				AuthServiceErrorLoggingUtility.CheckWebServiceExceptionAndRequestStatus(args.Error, null, true,
				                                                                        ExecutionUrl));
	    }

		private Version checkAndConvertAuthServiceVersion(object version)
		{
			try
			{
				var authServiceVersion = new Version((string)version);

				// Example: with current version 1.0.0, a server reply of "1.2" is logged as a
				// non-critical error but is still returned.
				if (_currentVersion < authServiceVersion)
				{
					AuthServiceErrorLoggingUtility.HandleNonCriticalError(String.Format("Unexpected auth service version: {0}", version), ExecutionUrl);
				}

				return authServiceVersion;
			}
			catch (Exception ex)
			{
				AuthServiceErrorLoggingUtility.HandleCriticalError("Unable to retrieve auth service version!", ex, ExecutionUrl);
			}

			return null;
		}
	}
}
