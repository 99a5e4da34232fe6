/*
 * Wraps the auth service's web methods as async commands and keeps the logged-in session alive.
 * Each public call checks its arguments and builds a command bound to this object, which acts as
 * both proxy holder and failover strategy. performCommand stores the command by CommandId until
 * its Completed event removes it, then runs it either synchronously or asynchronously. A new
 * authentication result is stored and arms a one-shot timer, and a successful activity report arms
 * it again. NotAuthenticated or AlreadyLoggedIn clears the stored result and raises
 * NotAuthenticated. LogoutAsync disposes the timer, cancels the pending commands and sends the
 * logout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using QUAREVIA.Trader.Core.AsyncCommand;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;
using ServiceTypes = QUAREVIA.Trader.DataAccess.AuthServiceWebReference.ServiceTypes;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
	internal sealed class AuthServiceWrapperImpl : IAuthServiceWrapper, IAuthServiceProxyHolder, IProxyExecutionStrategy
	{
		/// <summary>
		/// GetVersionCommand compares the server's version with this one, and logs a newer server
		/// version as a non-critical error.
		/// </summary>
		private static readonly Version INITIAL_VERSION = new Version(1, 0, 0);

		/// <summary>
		/// Seconds range for the failover wait; Random.Next excludes the upper bound, so each draw
		/// is 1 to 29 before the multiplier.
		/// </summary>
		private const int MIN_REQUESTING_INTERVAL_IN_SECONDS = 1;
		private const int MAX_REQUESTING_INTERVAL_IN_SECONDS = 30;
		/// <summary>
		/// Minutes range for the activity report delay; the +1 in startTimerForReporting makes 20
		/// reachable.
		/// </summary>
		private const int MIN_REPORTING_INTERVAL_IN_MINUTES = 14;
		private const int MAX_REPORTING_INTERVAL_IN_MINUTES = 20;

		/// <summary>
		/// Named values for performCommand's async flag, so callers read as intent rather than a
		/// bare bool.
		/// </summary>
		private const bool SYNCHRONOUSLY = false;
		private const bool ASYNCHRONOUSLY = true;

		/// <summary>
		/// One-shot timer that starts disabled; it is also the lock object for Change and Dispose.
		/// </summary>
		private readonly Timer _timerForReporting;

		/// <summary>
		/// Commands in flight, keyed by CommandId, guarded by the collection's SyncRoot;
		/// processCommandCompleted removes each one when it completes.
		/// </summary>
		private readonly Dictionary<object, IAsyncCommand> _authServiceCommands = new Dictionary<object, IAsyncCommand>();
		private readonly object _authResultSyncLock = new object();
		private readonly Random _rand = new Random();

		/// <summary>
		/// Set only in ProcessNewAuthenticationResult and never cleared in this class; once true,
		/// failover loops without end and the wait grows.
		/// </summary>
		private volatile bool _isLoggedIn;
		/// <summary>
		/// Once LogoutAsync sets this, activity reports stop and the timer is not armed again.
		/// </summary>
		private volatile bool _isLoggingOut;

		private FailoverUrlList _urlList;

		public event EventHandler NotAuthenticated;

		private AuthenticationResult _authenticateResult;
		/// <summary>
		/// Consecutive failed calls while logged in; it scales the failover wait and
		/// ReportSucessfulCall resets it.
		/// </summary>
		private int _errorAttemptsCallsCount;

		public AuthServiceWrapperImpl(string[] urlList)
		{
			// An empty array skips building the list, because FailoverUrlList throws on an empty
			// collection; SetAuthServiceUrls can supply the list later.
			if (urlList.Length > 0)
			{
				SetAuthServiceUrls(urlList);
			}

			// Due time Infinite keeps the timer idle until the first authentication result
			// arrives.
			_timerForReporting = new Timer(processTimerCallback, null, Timeout.Infinite, Timeout.Infinite);
		}

		public void GetVersion(VersionCallback callback)
		{
			performCommand(new GetVersionCommand(INITIAL_VERSION, callback, this), SYNCHRONOUSLY);
		}

		public void SetAuthServiceUrls(ICollection<string> urls)
		{
			// A new list replaces the old one, so failover starts again from the first URL; the
			// constructor throws if no valid URL remains.
			_urlList = new FailoverUrlList(urls);
		}

		public void Authenticate(int gwTraderId, string gwTraderName, string gwLocationName, AuthenticateCallback callback)
		{
			checkAuthParams(gwTraderName, gwLocationName, callback);

			performCommand(new AuthenticateCommand(gwTraderId, gwTraderName, gwLocationName, callback, this, AuthenticationContext.GetClientInfoXml()), SYNCHRONOUSLY);
		}

		public void Reauthenticate(int gwTraderId, string gwTraderName, string gwLocationName, uint previousROMNumber, bool suppressException, AuthenticateCallback callback)
		{
			reauthenticate(gwTraderId, gwTraderName, gwLocationName, previousROMNumber, suppressException, callback, SYNCHRONOUSLY);
		}

		public void ReauthenticateAsync(int gwTraderId, string gwTraderName, string gwLocationName, uint previousROMNumber, bool suppressException, AuthenticateCallback callback)
		{
			reauthenticate(gwTraderId, gwTraderName, gwLocationName, previousROMNumber, suppressException, callback, ASYNCHRONOUSLY);
		}

		public void BalanceClient(uint clientROMNumber, byte[] sessionInfo, ServiceTypes serviceTypeFlags, bool changeLocation, bool suppressException, BalancingCallback callback)
		{
			balanceClient(clientROMNumber, sessionInfo, serviceTypeFlags, changeLocation, suppressException, callback, SYNCHRONOUSLY);
		}

		public void BalanceClientAsync(uint clientROMNumber, byte[] sessionInfo, ServiceTypes serviceTypeFlags, bool changeLocation, bool suppressException, BalancingCallback callback)
		{
			balanceClient(clientROMNumber, sessionInfo, serviceTypeFlags, changeLocation, suppressException, callback, ASYNCHRONOUSLY);
		}

		public void LogoutAsync(uint clientROMNumber, byte[] sessionInfo)
		{
			if (sessionInfo == null)
			{
				throw new ArgumentNullException("sessionInfo");
			}

			// The flag is set before the timer is disposed so that startTimerForReporting and
			// reportClientActivity bail out instead of arming or reporting.
			_isLoggingOut = true;

			lock (_timerForReporting)
			{
				_timerForReporting.Dispose();
			}

			IAsyncCommand[] authServiceCommands = null;
			// Commands are copied under the lock and cancelled outside it, because their
			// completion handler takes the same lock and removes entries.
			lock (((ICollection)_authServiceCommands).SyncRoot)
			{
				if (_authServiceCommands.Count > 0)
				{
					authServiceCommands = new IAsyncCommand[_authServiceCommands.Values.Count];
					_authServiceCommands.Values.CopyTo(authServiceCommands, 0);
				}
			}

			if (authServiceCommands != null)
			{
				foreach (var authServiceCommand in authServiceCommands)
				{
					authServiceCommand.CancelAsync();
				}
			}

			// The logout is not registered in _authServiceCommands, so the cancellation above
			// cannot reach it; its ExecuteAsync waits up to five seconds.
			new LogoutCommand(clientROMNumber, sessionInfo, this).ExecuteAsync();			
		}

		bool IProxyExecutionStrategy.UseInfinitFailoverLoop
		{
			get { return _isLoggedIn; }
		}

		string IProxyExecutionStrategy.CurrentUrl
		{
			get { return ComponentHome<IAuthServiceProxy>.GetComponent().Url; }
			set { ComponentHome<IAuthServiceProxy>.GetComponent().Url = value; }
		}

		void IProxyExecutionStrategy.RenewConnection()
		{
			CertificateValidatorsWrapper.UpdateCertificateValidators();
			ComponentHome<IAuthServiceProxy>.GetComponent().Discover();
		}

		void IProxyExecutionStrategy.ReportSucessfulCall()
		{
			_errorAttemptsCallsCount = 0;
		}

		/// <summary>
		/// Example while logged in: successive failures give multipliers 1, 2, 3 and so on. The
		/// counter is capped at 9, so from the tenth failure on the multiplier stays 10, which
		/// allows waits of up to 290 seconds. Before login the multiplier is always 1.
		/// </summary>
		int IProxyExecutionStrategy.GetFailoverInterval(Random random)
		{
			var multiplier = 1;
			if (_isLoggedIn)
			{
				multiplier = ++_errorAttemptsCallsCount;
				_errorAttemptsCallsCount = Math.Min(_errorAttemptsCallsCount, 10 - 1);
			}

			return multiplier * random.Next(MIN_REQUESTING_INTERVAL_IN_SECONDS, MAX_REQUESTING_INTERVAL_IN_SECONDS);
		}

		FailoverUrlList IProxyExecutionStrategy.Urls
		{
			get { return _urlList; }
		}

		IProxyExecutionStrategy IAuthServiceProxyHolder.ProxyExecutionStrategy
		{
			get { return this; }
		}

		void IAuthServiceProxyHolder.ProcessNewAuthenticationResult(AuthenticationResult authResult)
		{
			_isLoggedIn = true;

			lock (_authResultSyncLock)
			{
				_authenticateResult = authResult;
			}

			// Every new result restarts the delay, so an earlier pending report is pushed back.
			startTimerForReporting();
		}

		bool IAuthServiceProxyHolder.CheckNotAuthenticatedState(RequestStatus? requestStatus)
		{
			// The null check means the result is cleared and the event raised once per stored
			// result, not on every later NotAuthenticated reply.
			if (_authenticateResult != null && (requestStatus == RequestStatus.NotAuthenticated || requestStatus == RequestStatus.AlreadyLoggedIn))
			{
				lock(_authResultSyncLock)
				{
					_authenticateResult = null;
				}

				onNotAuthenticated();
			}

			// A false return tells commands to ignore the status; a null status (no result) counts
			// as honoured.
			return requestStatus != RequestStatus.NotAuthenticated && requestStatus != RequestStatus.AlreadyLoggedIn;
		}

		void IAuthServiceProxyHolder.ProcessReportingRequestStatus(RequestStatus requestStatus)
		{
			// Only Success arms the one-shot timer again. Any other status, including errors,
			// leaves reporting stopped until a new authentication result arrives.
			if (((IAuthServiceProxyHolder)this).CheckNotAuthenticatedState(requestStatus))
			{
				if (requestStatus == RequestStatus.Success)
				{
					startTimerForReporting();
				}
			}
		}

		private void balanceClient(uint clientROMNumber, byte[] sessionInfo, ServiceTypes serviceTypeFlags, bool changeLocation, bool suppressException, BalancingCallback callback, bool async)
		{
			checkBalanceParams(sessionInfo, callback);

			performCommand(new BalanceClientCommand(clientROMNumber, sessionInfo, serviceTypeFlags, changeLocation, suppressException, callback, this), async);
		}

		private void reauthenticate(int gwTraderId, string gwTraderName, string gwLocationName, uint previousROMNumber, bool suppressException, AuthenticateCallback callback, bool async)
		{
			checkAuthParams(gwTraderName, gwLocationName, callback);

			performCommand(new ReauthenticateCommand(gwTraderId, gwTraderName, gwLocationName, previousROMNumber, suppressException, callback, this, AuthenticationContext.GetClientInfoXml()), async);
		}

		private void onNotAuthenticated()
		{
			var evt = NotAuthenticated;
			if (evt == null)
			{
				return;
			}

			// Send blocks the calling thread until the handlers have run on the synchronizer's
			// context.
			Synchronizer.Context.Send(delegate
				{
					evt.Invoke(this, EventArgs.Empty);
				}, null);
		}

		/// <summary>
		/// This relies on args.UserState being the CommandId used as the key in performCommand;
		/// otherwise the indexer throws KeyNotFoundException.
		/// </summary>
		private void processCommandCompleted(object sender, AsyncCompletedEventArgs args)
		{
			lock(((ICollection)_authServiceCommands).SyncRoot)
			{
				_authServiceCommands[args.UserState].Completed -= processCommandCompleted;
				_authServiceCommands.Remove(args.UserState);
			}
		}

		private void reportClientActivity()
		{
			// A quick check without the lock; it is repeated inside the lock because
			// CheckNotAuthenticatedState can clear the result in between.
			if (_authenticateResult == null || _isLoggingOut)
			{
				return;
			}

			uint clientRomNumber;
			byte[] sessionInfo;
			lock (_authResultSyncLock)
			{
				if (_authenticateResult == null)
				{
					return;
				}

				clientRomNumber = _authenticateResult.Token.ClientRomNumber;

				// The command gets its own copy of the session bytes, so it does not share the
				// token's array.
				sessionInfo = new byte[_authenticateResult.Token.SessionInfo.Length];
				_authenticateResult.Token.SessionInfo.CopyTo(sessionInfo, 0);
			}

			// The call runs synchronously on the timer's thread; the timer stays idle until
			// ProcessReportingRequestStatus sees Success.
			performCommand(new ReportClientActivityCommand(clientRomNumber, sessionInfo, this), SYNCHRONOUSLY);
		}

		private void processTimerCallback(object sender)
		{
			reportClientActivity();
		}

		private void startTimerForReporting()
		{
			if (_isLoggingOut)
			{
				return;
			}

			lock (_timerForReporting)
			{
				// Example: Next(14, 21) returns 17, giving a due time of 1,020,000 ms; the
				// Infinite period keeps the timer one-shot.
				_timerForReporting.Change((int)TimeSpan.FromMinutes(_rand.Next(MIN_REPORTING_INTERVAL_IN_MINUTES, MAX_REPORTING_INTERVAL_IN_MINUTES + 1)).TotalMilliseconds, Timeout.Infinite);
			}
		}

		/// <summary>
		/// The trader name must be non-empty, while the location name may be empty but not null.
		/// </summary>
		private static void checkAuthParams(string gwTraderName, string gwLocationName, Delegate callback)
		{
			if (String.IsNullOrEmpty(gwTraderName))
			{
				throw new ArgumentException("Could not be null or empty!", "gwTraderName");
			}

			if (gwLocationName == null)
			{
				throw new ArgumentNullException("gwLocationName");
			}

			checkCallback(callback);
		}

		private static void checkBalanceParams(byte[] sessionInfo, Delegate callback)
		{
			if (sessionInfo == null)
			{
				throw new ArgumentNullException("sessionInfo");
			}

			checkCallback(callback);
		}

		private static void checkCallback(Delegate callback)
		{
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}
		}

		/// <summary>
		/// The command is registered before it runs, so processCommandCompleted finds its entry
		/// even when Execute completes synchronously; a repeated CommandId overwrites the entry.
		/// </summary>
		private void performCommand(IAsyncCommand command, bool async)
		{
			command.Completed += processCommandCompleted;

			lock (((ICollection)_authServiceCommands).SyncRoot)
			{
				_authServiceCommands[command.CommandId] = command;
			}

			if (async)
			{
				command.ExecuteAsync();
			}
			else
			{
				command.Execute();
			}
		}
	}
}
