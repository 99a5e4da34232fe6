/*
 * Calls the auth service's BalanceClient for an existing session and passes the result to a
 * BalancingCallback. First the request status goes through the proxy holder's not-authenticated
 * check. On NotAuthenticated or AlreadyLoggedIn the callback is skipped entirely. Otherwise the
 * caller receives the raw result together with the critical error computed from the exception and
 * status.
 */
using System;
using System.Runtime.InteropServices;
using QUAREVIA.Trader.Core.ComponentFramework;
using RequestStatus = QUAREVIA.Trader.DataAccess.AuthServiceWebReference.RequestStatus;
using BalancingResult = QUAREVIA.Trader.DataAccess.AuthServiceWebReference.BalancingResult;
using ServiceTypes = QUAREVIA.Trader.DataAccess.AuthServiceWebReference.ServiceTypes;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
	[StructLayout(LayoutKind.Auto)]
	internal sealed class BalanceClientCommand : AuthServiceAsyncCommand<BalancingResult>
	{
		private readonly uint _clientROMNumber;
		private readonly byte[] _sessionInfo;
		private readonly ServiceTypes _serviceTypeFlags;
		private readonly bool _changeLocation;
		private readonly BalancingCallback _callback;
		private readonly bool _suppressException;
		private readonly IAuthServiceProxyHolder _proxyHolder;

		public BalanceClientCommand(uint clientROMNumber, byte[] sessionInfo, ServiceTypes serviceTypeFlags, bool changeLocation,
			bool suppressException, BalancingCallback callback, IAuthServiceProxyHolder proxyHolder) : base(proxyHolder.ProxyExecutionStrategy, "BalanceClient")
		{
			_clientROMNumber = clientROMNumber;
			_sessionInfo = sessionInfo;
			_serviceTypeFlags = serviceTypeFlags;
			_changeLocation = changeLocation;
			_suppressException = suppressException;
			_callback = callback;
			_proxyHolder = proxyHolder;
		}

		protected override BalancingResult ExecuteWebMethod()
		{
			// The session bytes are masked as asterisks in the log line.
			AuthServiceErrorLoggingUtility.LogWebMethodCall(String.Format("{0}({1},*****, {2}, ChangeLocation = {3})", CommandName, _clientROMNumber, _serviceTypeFlags, _changeLocation), ExecutionUrl);
			return ComponentHome<IAuthServiceProxy>.GetComponent().BalanceClient(_clientROMNumber, _sessionInfo, _serviceTypeFlags, _changeLocation);
		}

		protected override void ProcessCommandResult(CommandCompletedEventArgs args)
		{
			RequestStatus? requestStatus = null;
			if (args.CommandResult != null)
			{
				requestStatus = args.CommandResult.RequestStatus;
			}

			AuthServiceErrorLoggingUtility.LogRequestStatus(CommandName, ExecutionUrl, requestStatus);

			var honourRequestStatus = _proxyHolder.CheckNotAuthenticatedState(requestStatus);
			if (!honourRequestStatus && _suppressException)
			{
				// When suppressing, the rejected status is rewritten before the error check, so
				// that check sees NoAvailableRomNumbers instead of the login failure.
				requestStatus = RequestStatus.NoAvailableRomNumbers;
			}

			var criticalError = AuthServiceErrorLoggingUtility.CheckWebServiceExceptionAndRequestStatus(args.Error, requestStatus, applyNoServersErrorToSuppressException(requestStatus, _suppressException), ExecutionUrl);

			if (honourRequestStatus)
			{
				if (requestStatus == RequestStatus.Success)
				{
					AuthServiceErrorLoggingUtility.LogBalancingResult(CommandName, ExecutionUrl, args.CommandResult);
				}

				// The result can be null when no result came back, so callers should check the
				// critical error first.
				_callback(args.CommandResult, criticalError);
			}
		}

		/// <summary>
		/// The suppress flag for the error check is true when the caller asked for it, or when the
		/// status is NoAvailableDataServers or NoAvailableMetadataServers. Example: with
		/// suppressException false and status NoAvailableDataServers, it returns true.
		/// </summary>
		private static bool applyNoServersErrorToSuppressException(RequestStatus? requestStatus, bool suppressException)
		{
			if (suppressException)
			{
				return true;
			}

			return requestStatus.HasValue && 
                (requestStatus == RequestStatus.NoAvailableDataServers || requestStatus == RequestStatus.NoAvailableMetadataServers);
		}
	}
}
