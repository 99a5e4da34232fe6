using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using QUAREVIA.Trader.Core.Config;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Configuration;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Currency;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements.Responses;
using QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState;
using QUAREVIA.Trader.DataAccess.SessionManager.FeatureEnablement;
using QUAREVIA.Trader.Domain.Instruments.Subscription;
using QUAREVIA.Trader.Domain.OrderRouting.Margins;
using QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement;
using QUAREVIA.Trader.Domain.OrderRouting.Position;
using QUAREVIA.Trader.Domain.OrderRouting.InstrumentPosition;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using QUAREVIA.Trader.Domain.OrderRouting.EnvironmentChange;
using Core = QUAREVIA.Trader.Core;
using SessionInternal = QUAREVIA.Trader.DataAccess.SessionManager.Session.BaseLogicalSession;
using InstrumentPositionCollection = QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects.ActiveCollectionBase<QUAREVIA.Trader.Domain.OrderRouting.Position.IRealtimeInstrumentPosition, string>;
using Microsoft.Practices.ObjectBuilder2;
using Unity;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
    /// <summary>
    /// State lives in plain dictionaries, sets and flags with no locking; timeout callbacks are
    /// scheduled through PendingCalls with Synchronizer.Context.
    /// </summary>
    internal sealed class AccountManagerImpl : IAccountManager, IRunnableComponent, IEnvironmentChangeProcessor
    {
        /// <summary>
        /// Built in the constructor from the _knownFcm set. RequestData is called when enablements
        /// are applied, when a new FCM appears or when failover completes; StopRequest is called on
        /// cleanup and at the start of failover.
        /// </summary>
        private readonly CurrencyRatesImpl _currencyRates;
        /// <summary>
        /// Accounts authorized after the first list whose enablements are still pending, keyed by
        /// account id. An entry is removed when both enablements have arrived or when the
        /// authorization is revoked.
        /// </summary>
        private readonly Dictionary<int, AuthorizationProcessData> _waitingForInitialization = new Dictionary<int, AuthorizationProcessData>();
        /// <summary>
        /// Trading interface enablements applied per FCM id. A newly authorized account of an FCM
        /// found here reuses the stored value, so no new query is sent.
        /// </summary>
        private readonly Dictionary<int, TradingInterfaceEnablements> _tradingInterfaceEnablementsByFcms = new Dictionary<int, TradingInterfaceEnablements>();
        /// <summary>
        /// FCM ids of authorized accounts. Used to build the initial enablement query and as the
        /// set of FCMs that must each get an enablement entry.
        /// </summary>
        private readonly HashSet<int> _knownFcm = new HashSet<int>();
        /// <summary>
        /// Every account object created since the last cleanup, authorized or not. Revoked accounts
        /// stay here, so a later re-authorization reuses the same object.
        /// </summary>
        private readonly IDictionary<int, IAccount> _allAccountsByAccountId = new Dictionary<int, IAccount>();
        /// <summary>
        /// The currently authorized subset of _allAccountsByAccountId. Accounts still waiting for
        /// enablements are already in here.
        /// </summary>
        private readonly IDictionary<int, IAccountInternal> _authorizedAccounts = new Dictionary<int, IAccountInternal>();

        /// <summary>
        /// Aggregate collections created on the first account list. Their DataComplete is
        /// recomputed whenever an account reports a change in positions completeness.
        /// </summary>
        private InstrumentPositionCollection _allUnmatchedPositionCollection;
        private InstrumentPositionCollection _allMatchedPositionCollection;
        /// <summary>
        /// All account objects, filtered by AccountByDataCompleteFilter and sorted by display name.
        /// This is the instance GetAccounts returns.
        /// </summary>
        private AccountCollection _allAccounts;
        /// <summary>
        /// True once the first account list has been processed; later lists take the failover path.
        /// The flag is reset only by processSessionStateChanged when cleanup is required.
        /// </summary>
        private bool _initialAccountListReceived;

        private readonly IOrderRoutingSettings _localOrderRoutingSettings;
        private readonly IPositionManagerInternal _positionManager;
        private readonly IMarginProviderInternal _marginProvider;
        private readonly CurrentDayFillAsynchronousQuery _currentDayFillQuery;
        private readonly HistoricalBalanceAsynchronousQuery _historicalBalanceQuery;
        private readonly HistoricalPositionsAsynchronousQuery _historicalPositionsQuery;
        private readonly IFrameworkLifecycle _frameworkLifecycle;
        private readonly IAccountAuthorizationNotifier _accountAthorizationNotifier;
        private readonly ILogger _logger;
        private readonly IGatewaySession _gatewaySession;
        private readonly IOrderEnablementProvider _orderEnablementProvider;
        private readonly IFeatureEnablementsManager _featureEnablementsManager;
        /// <summary>
        /// Timeout value passed to PendingCalls.Add for both the initial query and the per-FCM
        /// trading interface enablement queries.
        /// </summary>
        private const int ENABLEMENTS_TIMEOUT = 60;
        /// <summary>
        /// Section name used to store per-FCM enablements in, and read them back from, the
        /// CachedEnablements store.
        /// </summary>
        private const string TRADING_INTERFACE_ENABLEMENT_SECTION = "Trading Interface";
        /// <summary>
        /// Set when the initial query either answers or times out. It stops the timeout handler
        /// from applying the enablements a second time after a response has been handled.
        /// </summary>
        private bool _tradingInterfaceEnablementsQueryCompleted;
        /// <summary>
        /// notifyAccountsCompleted proceeds only when both this flag and
        /// _orderEnablementsAreReceived are true; requestInitialEnablements resets both.
        /// </summary>
        private bool _tradingInterfaceEnablementsAreReceived;
        private bool _orderEnablementsAreReceived;
        /// <summary>
        /// Set at the end of notifyAccountsCompleted. Afterwards a NotConnected state no longer
        /// triggers cleanup, and a repeated completion only logs a warning.
        /// </summary>
        private bool _logonCompleted;
        /// <summary>
        /// Result of the initial query, held until feature enablements are complete. Null means the
        /// cached enablements are used instead.
        /// </summary>
        private Dictionary<int, TradingInterfaceEnablements> _receivedTradingInterfaceEnablements;
        /// <summary>
        /// Fixed per instance; it is the timer key for the initial query and the prefix of every
        /// per-FCM timer key.
        /// </summary>
        private readonly Guid _enablementsTimeoutCallbackKey = Guid.NewGuid();
        /// <summary>
        /// Maps query message id to FCM id for outstanding per-FCM requests.
        /// requestAdditionalInterfaceEnablementsForFcm checks ContainsValue, so each FCM has at
        /// most one entry.
        /// </summary>
        private readonly Dictionary<Guid, int> _requestedTradingInterfaceEnablements = new Dictionary<Guid, int>();
        /// <summary>
        /// True from the arrival of a failover list until checkFailoverCompletion finds no account
        /// waiting. While it is set, data and currency requests for new accounts are deferred.
        /// </summary>
        private bool _holdOnAccountDataRequestsForFailover;
        /// <summary>
        /// Remembers that a "no accounts for DOM trader / order ticket" notification was sent, so
        /// it is sent once per loss. checkOrderPlacementInterfaceStillEnabled clears it when the
        /// interface becomes available again.
        /// </summary>
        private bool _notificationSentDomTraderUnavailable;
        private bool _notificationSentOrderTicketUnavailable;

        /// <summary>
        /// Resolved by Unity through the named dependencies. positionManager and marginProvider are
        /// cast directly to their internal interfaces, so an injected object that lacks them throws
        /// InvalidCastException here.
        /// </summary>
        [InjectionConstructor]
        public AccountManagerImpl([Dependency("GatewaySession")] IGatewaySession gatewaySession,
            [Dependency("OrderRoutingSettings")] IOrderRoutingSettings localOrderRoutingSettings,
            [Dependency("PositionManager")] IPositionManager positionManager,
            [Dependency("MarginProvider")] IMarginProvider marginProvider,
            [Dependency("FrameworkLifecycle")] IFrameworkLifecycle frameworkLifecycle,
            [Dependency("AccountAuthorizationNotifier")] IAccountAuthorizationNotifier accountAthorizationNotifier,
            [Dependency("EnablementProvider")] IOrderEnablementProvider orderEnablementProvider,
            [Dependency("FeatureEnablementsManager")] IFeatureEnablementsManager featureEnablementsManager,
            [Dependency("Logger")] ILogger logger)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(localOrderRoutingSettings, "localOrderRoutingSettings");
            QUAREVIAUtils.VerifyArgumentNotNull(positionManager, "positionManager");
            QUAREVIAUtils.VerifyArgumentNotNull(marginProvider, "marginProvider");
            QUAREVIAUtils.VerifyArgumentNotNull(frameworkLifecycle, "frameworkLifecycle");
            QUAREVIAUtils.VerifyArgumentNotNull(orderEnablementProvider, "orderEnablementProvider");
            QUAREVIAUtils.VerifyArgumentNotNull(featureEnablementsManager, "featureEnablementsManager");
            QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");
            QUAREVIAUtils.VerifyArgumentNotNull(gatewaySession, "gatewaySession");
            QUAREVIAUtils.VerifyArgumentNotNull(accountAthorizationNotifier, "accountAthorizationNotifier");

            ComponentHome<ILogger>.GetComponent().Debug("AccountManager Instance Created");

            _localOrderRoutingSettings = localOrderRoutingSettings;
            _positionManager = (IPositionManagerInternal) positionManager;
            _marginProvider = (IMarginProviderInternal) marginProvider;
            _currencyRates = new CurrencyRatesImpl(_knownFcm);
            _frameworkLifecycle = frameworkLifecycle;
            _accountAthorizationNotifier = accountAthorizationNotifier;
            _orderEnablementProvider = orderEnablementProvider;
            _featureEnablementsManager = featureEnablementsManager;
            _logger = logger;
            _gatewaySession = gatewaySession;

            // All three query objects share this manager's session, lifecycle and logger; they are
            // cancelled together on cleanup and failover.
            _currentDayFillQuery = new CurrentDayFillAsynchronousQuery(_gatewaySession, _frameworkLifecycle, _logger);
            _historicalPositionsQuery = new HistoricalPositionsAsynchronousQuery(_gatewaySession, _frameworkLifecycle, _logger);
            _historicalBalanceQuery = new HistoricalBalanceAsynchronousQuery(_gatewaySession, _frameworkLifecycle, _logger);
        }

        #region AccountsAndPositionsInitialization
        /// <summary>
        /// Handler for every account list the session sends. The first list sets up accounts and
        /// starts the enablement requests; any later list is reconciled as a failover.
        /// </summary>
        private void processAccountsReceived(AccountData[] accountList)
        {
            var events = _initialAccountListReceived ? "failover" : "initial logon";
            var accounts = accountList.Select(data =>
                String.Format("      {0,4}:{1,-9} - {2,-25} ({3}:{4})", data.FCMID.ToString(CultureInfo.InvariantCulture), data.AccountID.ToString(CultureInfo.InvariantCulture), data.AccountName, data.FCM, data.FCMAccountID)).JoinStrings(Environment.NewLine);

            _logger.Info(string.Format("AccAuth: After {0} Trader is authorized for {1} accounts:{2}{3}", events, accountList.Length, Environment.NewLine, accounts));

            // The failover path returns before the empty check below, so an empty failover list
            // removes every authorization instead of throwing.
            if (_initialAccountListReceived)
            {
                updateAccountsListOnFailover(accountList);
                return;
            }
            // From here on, later lists are treated as failover until cleanup resets the flag.
            _initialAccountListReceived = true;

            if (accountList == null || accountList.Length == 0)
            {
                throw new ArgumentException("accountList is null or empty");
            }

            // Both aggregates come from the position manager with no base collection. Matched
            // holds positions with matched trades, and unmatched holds open positions.
            _allMatchedPositionCollection = getRealtimeInstrumentPositions(InstrumentPositionByHasMatchedTradesFilter.Instance);
            _allUnmatchedPositionCollection = getRealtimeInstrumentPositions(InstrumentPositionByIsOpenPositionFilter.Instance);

            // Rebuilt from scratch; the set collapses duplicates. For example, accounts 101 and
            // 102 under FCM 7 and account 103 under FCM 9 give {7, 9}.
            _knownFcm.Clear();
            foreach (var data in accountList)
            {
                var account = addAuthorizedAccount(data);
                _knownFcm.Add(account.FcmId);
            }

            // The position manager gets a new set built from the account ids just added, which it
            // uses to filter manual fills.
            _positionManager.FilterManualFillsByInitialAccountList(new HashSet<int>(_allAccountsByAccountId.Keys));

            // Created after all accounts exist so the collection starts with every account object.
            _allAccounts = new AccountCollection(AccountByDataCompleteFilter.Instance, new AccountByAccountDisplayNameSort(), _allAccountsByAccountId.Values);
            // Logon completion waits on both enablement answers started here.
            requestInitialEnablements();
        }

        /// <summary>
        /// An aggregate is complete only when every authorized account's matching collection
        /// reports complete; with no authorized accounts, All returns true.
        /// </summary>
        private void processPositionsDataCompleteChanged(IAccountInternal changedAccount)
        {
            _allMatchedPositionCollection.DataComplete = _authorizedAccounts.Values.All(account => account.GetPositionsWithMatchedTrades(PositionCollectionUpdateType.Any).DataComplete);
            _allUnmatchedPositionCollection.DataComplete = _authorizedAccounts.Values.All(account => account.GetPositionsWithUnmatchedTrades(PositionCollectionUpdateType.Any).DataComplete);
            _positionManager.ProcessLoadingFromGatewayCompleted(changedAccount);
        }

        private void processAccountDataCompleteChanged()
        {
            // The recompute is skipped until _allAccounts, which applies
            // AccountByDataCompleteFilter, holds as many entries as there are account objects.
            if (_allAccounts.Count != _allAccountsByAccountId.Count)
                return;
            _allAccounts.DataComplete = _allAccountsByAccountId.Values.All(account => account.GetAccountSummaryBizCollection().DataComplete);
        }
        #endregion

        #region IAccountManager Members
        /// <summary>
        /// Gets the full collection of realtime instrument positions for all accounts.
        /// </summary>
        /// <returns>Full collection of realtime instrument positions for all accounts</returns>
        public IActiveCollection<IRealtimeInstrumentPosition> GetPositionsWithUnmatchedTrades()
        {
            // Null until the first account list has been processed.
            return _allUnmatchedPositionCollection;
        }

        public IActiveCollection<IRealtimeInstrumentPosition> GetPositionsWithUnmatchedTrades(IFilter<IRealtimeInstrumentPosition> filters, ISort<IRealtimeInstrumentPosition> sorts)
        {
            // Builds a filtered, sorted view over the unmatched aggregate; the update type is
            // fixed to Any.
            return _positionManager.GetRealtimeInstrumentPositions<InstrumentPositionCollection>(filters, sorts, PositionCollectionUpdateType.Any, _allUnmatchedPositionCollection);
        }

        public IActiveCollection<IRealtimeInstrumentPosition> GetPositionsWithMatchedTrades(IFilter<IRealtimeInstrumentPosition> filters, ISort<IRealtimeInstrumentPosition> sorts, PositionCollectionUpdateType collectionUpdateType)
        {
            // Same as the unmatched overload, but over the matched aggregate and with the caller's
            // update type.
            return _positionManager.GetRealtimeInstrumentPositions<InstrumentPositionCollection>(filters, sorts, collectionUpdateType, _allMatchedPositionCollection);
        }

        /// <summary>
        /// Gets the full collection of account objects.
        /// </summary>
        /// <returns> The collection of accounts.<see cref="IActiveCollection{TBiz}"/></returns>
        public IActiveCollection<IAccount> GetAccounts()
        {
            return _allAccounts;
        }

        /// <summary>
        /// Gets sorted collection of wrapper objects for account data events based on <see cref="ISort{TBiz}"/>.
        /// </summary>
        /// <returns>List of account wrapper objects</returns>
        public IActiveCollection<IAccount> GetSortedAccounts(ISort<IAccount> sorts)
        {
            // A new collection on each call that is marked DataComplete at once, unlike
            // _allAccounts, whose DataComplete follows the account summaries.
            return new AccountCollection(AccountByDataCompleteFilter.Instance, sorts, _allAccountsByAccountId.Values)
            {
                DataComplete = true
            };
        }

        public IAccount GetAccount(int accountId)
        {
            // Returns null for an unknown id. It also returns revoked accounts, because their
            // objects stay in the dictionary until cleanup.
            return _allAccountsByAccountId.ContainsKey(accountId) ? _allAccountsByAccountId[accountId] : null;
        }

        public IEnumerable<IAccount> GetAccountList()
        {
            // This only logs. Before the first list the dictionary is empty, so the returned
            // Values view is empty.
            if (!_initialAccountListReceived)
            {
                _logger.Warn("IAccountManager.GetAccountList() called before Initialize call - empty list returned.");
            }
            return _allAccountsByAccountId.Values;
        }

        /// <summary>
        /// Provides access to CurrencyRates object
        /// </summary>
        public ICurrencyRates CurrencyRates
        {
            [DebuggerStepThrough]
            get { return _currencyRates; }
        }

        public bool QuantityOfAccountsIsOverLimit
        {
            // Uses >=, so reaching the limit counts as over. For example, a limit of 50 with 50
            // authorized accounts gives true.
            get { return _authorizedAccounts.Count >= Configuration.AccountQuantityLimit; }
        }
        #endregion

        #region AccountAuthorizationLogic

        private void cancelAllAccountsBalancesAndPositionsRequests()
        {
            _historicalBalanceQuery.Cancel();
            _currentDayFillQuery.Cancel();
            _historicalPositionsQuery.Cancel();
        }

        /// <summary>
        /// Undoes pending authorizations: for each waiting account, the per-FCM timer is removed
        /// and its order enablement authorization is revoked.
        /// </summary>
        private void cancelNewAuthorizedAccountsRequest()
        {
            foreach (var pair in _waitingForInitialization)
            {
                var fcmId = pair.Value.Account.FcmId;
                PendingCalls.Remove(composeKeyForInterfaceEnablementsRequest(fcmId));
                _orderEnablementProvider.RevokeAuthorization(pair.Value.Account);
            }

            // Distinct checks each FCM once. An FCM is forgotten only if no entry in
            // _authorizedAccounts still uses it.
            foreach (var fcmId in _waitingForInitialization.Select(pair => pair.Value.Account.FcmId).Distinct())
            {
                if (!_authorizedAccounts.Any(pair => pair.Value.FcmId == fcmId))
                {
                    _knownFcm.Remove(fcmId);
                    _tradingInterfaceEnablementsByFcms.Remove(fcmId);
                }
            }
            // Once cleared, responses to already-sent per-FCM queries find no mapping and are
            // ignored by processAdditionalInterfaceEnablements.
            _requestedTradingInterfaceEnablements.Clear();

            // Cleared last because both loops above enumerate it.
            _waitingForInitialization.Clear();
        }

        private void requestPositionsAndBalances()
        {
            if (_authorizedAccounts.Count == 0)
            {
                _logger.Warn("AccountManager: no authorized accounts to load positions and balanses");
                return;
            }
            // Takes one snapshot so balances and positions are requested for the same accounts.
            var accounts = _authorizedAccounts.Values.ToList();
            requestBalances(accounts, true);
            requestPosition(accounts, true);
        }

        private void requestPosition(ICollection<IAccountInternal> accounts, bool forAllAccounts)
        {
            // Loading is marked as started before the two position queries, which are both delayed
            // by Configuration.PositionRequestDelay.
            _positionManager.ProcessLoadingFromGatewayStarted(accounts);
            _currentDayFillQuery.ExecuteDelayed(accounts, forAllAccounts, Configuration.PositionRequestDelay);
            _historicalPositionsQuery.ExecuteDelayed(accounts, forAllAccounts, Configuration.PositionRequestDelay);
        }

        private void requestBalances(IEnumerable<IAccountInternal> accounts, bool forAllAccounts)
        {
            // Balances are requested without delay, unlike positions.
            _historicalBalanceQuery.Execute(accounts, forAllAccounts);
        }

        private InstrumentPositionCollection getRealtimeInstrumentPositions(IFilter<IRealtimeInstrumentPosition> filter)
        {
            // The result is cast to the aliased collection type. It is sorted by account and full
            // symbol and has no base collection.
            return (InstrumentPositionCollection) _positionManager.GetRealtimeInstrumentPositions<IActiveCollection<IRealtimeInstrumentPosition>>(
                filter, InstrumentPositionByAccountAndFullSymbolSort.Instance, PositionCollectionUpdateType.Any, null);
        }

        /// <summary>
        /// A null account means every authorized account. An account that is not authorized gets
        /// the callback at once with an empty list, and no request is sent.
        /// </summary>
        public void RequestForCurrentDayTrades(IAccount account, Action<List<ITrade>> callback)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(callback, "callback");
            if (account == null)
            {
                // ToArray snapshots the authorized ids when the call is made.
                TradeCollection.RequestForAllAccounts(GetAuthorizedAccounts().ToArray(), _localOrderRoutingSettings, _frameworkLifecycle, _logger, callback);
            }
            else
            {
                if (account.IsAuthorized)
                {
                    TradeCollection.RequestForAccount(account.AccountId, _localOrderRoutingSettings, _frameworkLifecycle, _logger, callback);
                }
                else
                {
                    callback(new List<ITrade>());
                }
            }
        }
        #endregion

        #region IRunnableComponent Members

        /// <summary>
        /// Handlers only see events raised after Start; Stop removes the same five handlers.
        /// </summary>
        public void Start()
        {
            _gatewaySession.AccountsReceived += processAccountsReceived;
            _gatewaySession.StateChanged += processGatewaySessionStateChanged;
            _gatewaySession.ConnectionFailed += processGatewaySessionConnectionFailed;
            _currencyRates.Changed += processCurrencyRatesChanged;
            _featureEnablementsManager.DataCompleteChanged += processFeatureEnablementsManagerDataCompleteChanged;
        }

        public void Stop()
        {
            _gatewaySession.AccountsReceived -= processAccountsReceived;
            _gatewaySession.StateChanged -= processGatewaySessionStateChanged;
            _gatewaySession.ConnectionFailed -= processGatewaySessionConnectionFailed;
            _currencyRates.Changed -= processCurrencyRatesChanged;
            _featureEnablementsManager.DataCompleteChanged -= processFeatureEnablementsManagerDataCompleteChanged;
            // Manual fills are saved before cleanup revokes authorizations and clears the account
            // maps.
            _positionManager.SaveManualFills();
            fullCleanupOfInternalData();
        }
        #endregion

        private void initializeAccountsAndRequestBalancesAndPositions()
        {
            // Each account object is initialized before balances and positions are requested for
            // the authorized ones.
            foreach (IAccountInternal account in _allAccountsByAccountId.Values)
            {
                account.Initialize();
            }
            requestPositionsAndBalances();
        }

        private void processGatewaySessionStateChanged(object sender, StateChangedEventArgs stateChangedEventArgs)
        {
            // Both state changes and connection failures end in processSessionStateChanged.
            processSessionStateChanged(stateChangedEventArgs.State);
        }

        private void processGatewaySessionConnectionFailed(object sender, ConnectionFailedEventArgs e)
        {
            // A connection failure is acted on only when the sender is a BaseLogicalSession; its
            // current state is then evaluated like a state change.
            var logicalSession = sender as SessionInternal;
            if (logicalSession != null)
            {
                processSessionStateChanged(logicalSession.State);
            }
        }

        private void processSessionStateChanged(LogicalSessionStates state)
        {
            var logPrefix = String.Format("Processing of gateway session state change in Account Manager. State={0}, InititialAccountsListReceived={1}, LogonComplete={2}. Action: ", state, _initialAccountListReceived, _logonCompleted);

            if (!isCleanupRequired(state))
            {
                _logger.Info(logPrefix + "Ignoring");
                return;
            }

            _logger.Info(logPrefix + "Clear internal data");
            // Both flags are cleared before cleanup, so the next account list is handled as an
            // initial logon and a fresh logon completion.
            _initialAccountListReceived = false;
            _logonCompleted = false;

            fullCleanupOfInternalData();

            // Order enablement work is stopped after the account data has been cleared.
            _orderEnablementProvider.StopRequestsAndClearData();
        }

        /// <summary>
        /// Decides cleanup. Before the first list there is nothing to clear. LoggingOff or Closed
        /// always clears. NotConnected clears only before logon has completed; after logon it is
        /// ignored and the accounts are kept.
        /// </summary>
        private bool isCleanupRequired(LogicalSessionStates state)
        {
            if (!_initialAccountListReceived)
            {
                //processed during initial logoff
                return false;
            }

            if (state == LogicalSessionStates.LoggingOff || state == LogicalSessionStates.Closed)
            {
                //this is normal logoff from Global Session and failover
                return true;
            }

            if (!_logonCompleted && state == LogicalSessionStates.NotConnected)
            {
                //requests for enablements are in progress or timeouted - need to cancell requests and clear data
                return true;
            }

            return false;
        }

        private void processCurrencyRatesChanged()
        {
            // Currency changes are pushed to every account object, including ones that are no
            // longer authorized.
            foreach (IAccountInternal account in _allAccountsByAccountId.Values)
            {
                account.ProcessCurrencyChanges();
            }
        }

        private void fullCleanupOfInternalData()
        {
            // Order matters: pending authorizations are cancelled while _authorizedAccounts is
            // still filled, because cancelNewAuthorizedAccountsRequest reads it to decide which
            // FCMs to forget.
            cancelAllAccountsBalancesAndPositionsRequests();
            cancelNewAuthorizedAccountsRequest();
            _currencyRates.StopRequest();
            PendingCalls.Remove(_enablementsTimeoutCallbackKey);
            _tradingInterfaceEnablementsByFcms.Clear();
            // Every account is detached from events; authorized ones are also revoked in the
            // account itself, the position manager and the margin provider.
            foreach (IAccountInternal account in _allAccountsByAccountId.Values)
            {
                account.DetachFromEvents();
                if (account.IsAuthorized)
                {
                    account.RevokeAuthorization();
                    _positionManager.RevokeAuthorization(account);
                    _marginProvider.RemoveMarginInfo(account);
                }
            }
            // The aggregate collections and _allAccounts are not reset here; they are replaced
            // when the next initial account list arrives.
            _allAccountsByAccountId.Clear();
            _authorizedAccounts.Clear();
            _receivedTradingInterfaceEnablements = null;
        }
        #region Environment Change Events handling


        public void ProcessAggregatedEnvironmentChangeEvent(EnvironmentChangeMask environmentChangeMask, List<int> accountIdentifiersList)
        {
            // Ids that are not currently authorized are dropped; the count check below logs a
            // warning when any were dropped.
            var accountList = new LinkedList<IAccountInternal>();
            foreach (var accountId in accountIdentifiersList)
            {
                IAccountInternal account;
                if (_authorizedAccounts.TryGetValue(accountId, out account))
                {
                    accountList.AddLast(account);
                }
            }

            if (accountList.Count != accountIdentifiersList.Count)
            {
                _logger.Warn("AccountManager: List of accounts for Aggregated Environment Change Event not matches with list of currently authorized accounts");
            }
            if (!accountList.Any())
            {
                return;
            }

            // For example, with three authorized accounts, ids {1,2} give false and ids {1,2,3}
            // give true.
            var forAllAccounts = _authorizedAccounts.Count == accountList.Count;


            // Each mask bit is tested on its own, so a mask with both Balance and Position
            // requests both.
            if ((environmentChangeMask & EnvironmentChangeMask.Balance) == EnvironmentChangeMask.Balance)
            {
                requestBalances(accountList, forAllAccounts);
            }


            if ((environmentChangeMask & EnvironmentChangeMask.Position) == EnvironmentChangeMask.Position)
            {
                requestPosition(accountList, forAllAccounts);
            }
        }

        public void ProcessStatementEvent(StatementExData data, HashSet<string> orders)
        {
            IAccountInternal account;
            // Only authorized accounts get the new statement date.
            if (_authorizedAccounts.TryGetValue(data.AccountId, out account))
            {
                account.UpdateLastStatementDateAndNotify(data.StatementDate);
            }
        }

        public void ProcessCurrentDayCurrencyEvent(int fcm)
        {
            // Rates are requested again whichever FCM raised the event.
            _currencyRates.RequestData();
        }

        public void ProcessAccountAuthorization(AccountAuthorizationData accountAuthData)
        {
            // New authorizations are processed before removals, and the forced logoff check runs
            // once after both.
            foreach (var accountData in accountAuthData.AuthorizedAcccounts)
            {
                processNewAuthorization(accountData);
            }

            foreach (var accountInfo in accountAuthData.RemovedAcccounts)
            {
                processRemovedAuthorization(accountInfo.AccountID);
            }
            checkTradingInterfaceEnablementsForForcedLogoffCase();
        }

        #endregion

        #region Consumer side methods to check acclount and its enablements

        /// <summary>
        /// finds suitable account for trading on specified interface according with active application
        /// </summary>
        /// <param name="interfaceFlag">application</param>
        /// <returns>IAccount, if any is authorized and enabled for requested interface.
        /// <para>If many exist, returns the first one in sort order</para>
        /// <para>If there is no suitable account, returns <c>null</c></para></returns>
        public IAccount GetAccountForTradingInterface(TradingInterfaceEnablements interfaceFlag)
        {
            // Defaults allInterfaces to true.
            return GetAccountForTradingInterface(interfaceFlag, true);
        }

        public IAccount GetAccountForTradingInterface(TradingInterfaceEnablements interfaceFlag, bool allInterfaces)
        {
            // Sorts the authorized accounts with their own comparison; List.Sort throws
            // InvalidOperationException if the elements are not comparable. The first account that
            // passes CheckEnabledForTradingInterface is returned, or null if none does.
            var accounts = _authorizedAccounts.Values.Cast<IAccount>().ToList();
            accounts.Sort();
            return accounts.FirstOrDefault(account => account.CheckEnabledForTradingInterface(interfaceFlag, allInterfaces));
        }

        /// <summary>
        /// <para>returns received Trading Interface enablements by FCM ID</para>
        /// </summary>
        /// <returns>FCM ID -> Enablements</returns>
        public IEnumerable<KeyValuePair<int, TradingInterfaceEnablements>> GetTradingInterfaceEnablements()
        {
            // Returns the field itself, not a copy, so callers see later updates and removals.
            return _tradingInterfaceEnablementsByFcms;
        }
        #endregion

        #region Enablements

        private void requestInitialEnablements()
        {
            // The flags are reset before both requests, so notifyAccountsCompleted waits for fresh
            // answers.
            _tradingInterfaceEnablementsAreReceived = false;
            _orderEnablementsAreReceived = false;
            _tradingInterfaceEnablementsQueryCompleted = false;
            requestInitialTradingInterfaceEnablements();
            _orderEnablementProvider.RequestInitialEnablements(processInitialOrderEnablements);
        }

        private void requestInitialTradingInterfaceEnablements()
        {
            var message = new TradingInterfaceEnablementsMessage(_knownFcm.ToArray());
            // The timer is registered before the query is sent, and its fixed key allows only one
            // initial timeout at a time.
            PendingCalls.Add(_enablementsTimeoutCallbackKey, new Action(processInitialTradingInterfaceEnablementsTimeout), Synchronizer.Context, new object[0], ENABLEMENTS_TIMEOUT);
            _gatewaySession.Query(message, processInitialTradingInterfaceEnablements);
        }

        private void processInitialTradingInterfaceEnablementsTimeout()
        {
            // Acts only if no response has been handled. It flags a communication error and leaves
            // the result null, so the cached enablements are applied.
            if (!_tradingInterfaceEnablementsQueryCompleted)
            {
                ComponentHome<IConnectionStatusMonitor>.GetComponent().HasApplicationLevelCommunicationErrors = true;
                _tradingInterfaceEnablementsQueryCompleted = true;
                _receivedTradingInterfaceEnablements = null;
                applyInitialTradingInterfaceEnablements();
            }
        }

        private void processInitialTradingInterfaceEnablements(S2CQueryResponse response)
        {
            PendingCalls.Remove(_enablementsTimeoutCallbackKey);
            // The timer is cancelled first. A broken query manager yields null, which sends
            // applyInitialTradingInterfaceEnablements to the cache path.
            _receivedTradingInterfaceEnablements = (!response.IsQueryManagerBroken) ? TradingInterfaceEnablementsResponse.Parse(response.DList, _knownFcm) : null;
            _tradingInterfaceEnablementsQueryCompleted = true;
            applyInitialTradingInterfaceEnablements();
        }

        private void processFeatureEnablementsManagerDataCompleteChanged()
        {
            // Feature enablement completion may be the last prerequisite, so it re-attempts the
            // apply.
            applyInitialTradingInterfaceEnablements();
        }

        /// <summary>
        /// Called from the response, the timeout and feature completion; it proceeds only once
        /// feature data is complete and the initial query has finished.
        /// </summary>
        private void applyInitialTradingInterfaceEnablements()
        {
            if (!_featureEnablementsManager.DataComplete)
            {
                //waitting for SpaceTime features vor the current FCM
                return;
            }
            if (!_tradingInterfaceEnablementsQueryCompleted)
            {
                //waitting for init enablement result
                return;
            }

            var allEnablements = _receivedTradingInterfaceEnablements;
            var configuratorAllowed = ComponentHome<ILocalConfigurator>.IsComponentConfigured();

            // Fresh data: each known FCM is resolved through getEnablementFromDictionary
            // (simple-mode masking or a fallback value) and stored in both maps.
            if (allEnablements != null)
            {
                foreach (var fcmId in _knownFcm)
                {
                    var enablement = getEnablementFromDictionary(allEnablements, fcmId);
                    _tradingInterfaceEnablementsByFcms[fcmId] = enablement; //include in current interface enablements dictionary (might contain enablement from additional requests)
                    allEnablements[fcmId] = enablement; //and add to order-to-account enablements dictionary
                }

                // The cache is written only when a local configurator component is configured.
                if (configuratorAllowed)
                {
                    //save to cached store
                    HashTableHelper.UpdateHashtable(StorageType.CachedEnablements, TRADING_INTERFACE_ENABLEMENT_SECTION, _tradingInterfaceEnablementsByFcms);
                }
            }
            else
            {
                //load from cached store
                allEnablements = readTradingInterfaceEnablementsFromCache(configuratorAllowed);
                // Cache path: missing FCMs are resolved through getEnablementFromDictionary, so
                // every known FCM has an entry. _tradingInterfaceEnablementsByFcms is not updated
                // on this path.
                foreach (var fcmId in _knownFcm)
                {
                    allEnablements[fcmId] = getEnablementFromDictionary(allEnablements, fcmId);
                }
            }

            //apply enablements to accounts
            foreach (var account in _authorizedAccounts.Values)
            {
                // Each authorized account's FCM was added to _knownFcm when it was authorized, so
                // the indexer finds an entry.
                account.SetTradingInterfaceEnablements(allEnablements[account.FcmId]);
            }

            _currencyRates.RequestData();
            _tradingInterfaceEnablementsAreReceived = true;
            // The fresh result is released; any later run of this method falls back to the cache
            // path.
            _receivedTradingInterfaceEnablements = null;
            notifyAccountsCompleted();
        }

        private void processInitialOrderEnablements()
        {
            _orderEnablementsAreReceived = true;
            notifyAccountsCompleted();
        }

        private void notifyAccountsCompleted()
        {
            // Whichever of the two enablement callbacks arrives second gets past this check.
            if (!_tradingInterfaceEnablementsAreReceived || !_orderEnablementsAreReceived)
            {
                return;
            }
            // Once logon is marked complete, a repeated completion only logs.
            if (_logonCompleted)
            {
                ComponentHome<ILogger>.GetComponent().Warn("Enablements have been received after timeout");
                return;
            }

            // With allInterfaces false, one account enabled for any supported interface is enough.
            // Without one, accounts are not initialized, but the session is still notified with
            // false.
            var traderHasAccounts = GetAccountForTradingInterface(supportedInterfaces, false) != null;
            _logger.Info("AccAuth: Logon process in AccountManager completed. " + (traderHasAccounts ? "Trader has account(s) for trading by DT / OT." : "Trader has no accounts for trading by DT / OT."));
            if (traderHasAccounts)
            {
                initializeAccountsAndRequestBalancesAndPositions();
                _marginProvider.RequestMarginInfo(_allAccountsByAccountId.Values, CurrencyRates);
            }
            _gatewaySession.NotifyAccountsDataIsReady(traderHasAccounts);
            // Set after the session has been notified.
            _logonCompleted = true;
        }

        private TradingInterfaceEnablements supportedInterfaces
        {
            get
            {
                // The interfaces that count as order placement for the forced logoff and logon
                // checks.
                return TradingInterfaceEnablements.OrderView | TradingInterfaceEnablements.ResponsiveDOMTrader | TradingInterfaceEnablements.DynamicDOMTrader;
            }
        }

        private void requestAdditionalInterfaceEnablementsForFcm(int fcmId)
        {
            // One query per FCM. Later accounts of the same FCM are served by its answer, because
            // applyAdditionalInterfaceEnablements updates every waiting account of that FCM.
            if (_requestedTradingInterfaceEnablements.ContainsValue(fcmId))
            {
                _logger.Info(string.Format("AccAuth: Trading Interface Enablement request for fcm {0} is already in progress.", fcmId));
                return;
            }
            _logger.Info("AccAuth: Requesting Trading Interface Enablement for fcm " + fcmId);

            var message = new TradingInterfaceEnablementsMessage(new[] {fcmId});
            // The id is recorded before sending so the response and the timeout can both be
            // matched to the FCM.
            _requestedTradingInterfaceEnablements[message.MessageId] = fcmId;
            // The timer carries the FCM and message id, so a timeout whose request is already gone
            // can detect it and do nothing.
            PendingCalls.Add(composeKeyForInterfaceEnablementsRequest(fcmId), new Action<int, Guid>(processAdditionalInterfaceEnablementsTimeout), Synchronizer.Context, new object[] {fcmId, message.MessageId}, ENABLEMENTS_TIMEOUT);
            _gatewaySession.Query(message, processAdditionalInterfaceEnablements);
        }

        private string composeKeyForInterfaceEnablementsRequest(int fcmId)
        {
            // Combines the instance guid with the FCM, for example "<guid>-fcm-7", so timers for
            // different FCMs and the initial query never share a key.
            return _enablementsTimeoutCallbackKey + "-fcm-" + fcmId;
        }

        private void processAdditionalInterfaceEnablements(S2CQueryResponse response)
        {
            // When this testing switch is set, the response is dropped and the pending timeout
            // later applies the cached value.
            if (EnablementsRequestTestingParameters.IgnoreAdditionalInterfaceEnablements)
            {
                return;
            }
            int fcmId;
            // An unknown id means the request was already timed out, removed or cancelled, so the
            // response is ignored.
            if (!_requestedTradingInterfaceEnablements.TryGetValue(response.MessageId, out fcmId))
            {
                return;
            }
            PendingCalls.Remove(composeKeyForInterfaceEnablementsRequest(fcmId));
            _requestedTradingInterfaceEnablements.Remove(response.MessageId);
            Dictionary<int, TradingInterfaceEnablements> allEnablements;
            TradingInterfaceEnablements enablement;
            // On success the live map and the cache are updated. On failure the cached value is
            // used for this FCM without changing _tradingInterfaceEnablementsByFcms.
            if (!response.IsQueryManagerBroken)
            {
                allEnablements = TradingInterfaceEnablementsResponse.Parse(response.DList, new HashSet<int>(new[] { fcmId }));
                enablement = getEnablementFromDictionary(allEnablements, fcmId);
                _tradingInterfaceEnablementsByFcms[fcmId] = enablement;

                //save to persistent cache
                if (ComponentHome<ILocalConfigurator>.IsComponentConfigured())
                {
                    HashTableHelper.UpdateHashtable(StorageType.CachedEnablements, TRADING_INTERFACE_ENABLEMENT_SECTION, _tradingInterfaceEnablementsByFcms);
                }
            }
            else
            {
                //load from persistent cache
                _logger.Warn("AccAuth: Trying load Trading Interface enablements from cache for fcm " + fcmId);
                allEnablements = readTradingInterfaceEnablementsFromCache(ComponentHome<ILocalConfigurator>.IsComponentConfigured());
                enablement = getEnablementFromDictionary(allEnablements, fcmId);
            }

            applyAdditionalInterfaceEnablements(fcmId, enablement);
        }

        private void processAdditionalInterfaceEnablementsTimeout(int fcmId, Guid queryId)
        {
            // Existing comment covers the race; a missing id means the response was already
            // handled.
            if (!_requestedTradingInterfaceEnablements.ContainsKey(queryId))
            {
                //even with removal of timer while query was received it looks possible to get timeout before removal of timer: atomicity is broken in case of immediate call of timout delegate.
                return;
            }
            // The id is removed first, so a response arriving later is ignored.
            _requestedTradingInterfaceEnablements.Remove(queryId);
            ComponentHome<IConnectionStatusMonitor>.GetComponent().HasApplicationLevelCommunicationErrors = true;
            _logger.Warn("AccAuth: Timeout on getting Trading Interface enablements for fcm " + fcmId);
            // Falls back to the cached value, or to the getEnablementFromDictionary default when
            // the cache has none.
            var enablements = readTradingInterfaceEnablementsFromCache(ComponentHome<ILocalConfigurator>.IsComponentConfigured());
            var enablement = getEnablementFromDictionary(enablements, fcmId);
            applyAdditionalInterfaceEnablements(fcmId, enablement);
        }

        private void applyAdditionalInterfaceEnablements(int fcmId, TradingInterfaceEnablements enablement)
        {
            // Marks the interface enablement received for each waiting account of this FCM and
            // collects those whose order enablement has also arrived.
            var waitingAccounts = new List<IAccountInternal>();
            foreach (var data in _waitingForInitialization.Values)
            {
                var account = data.Account;
                if (account.FcmId != fcmId)
                {
                    continue;
                }
                _logger.Info(string.Format("AccAuth: Applying received Trading Interface Enablement for fcm {0} to account {1}. Enablement {2}", fcmId, account.AccountDisplayName, enablement));
                account.SetTradingInterfaceEnablements(enablement);
                data.SetTradingInterfaceEnablementsReceived();
                if (data.AreAllEnablementsReceived)
                {
                    waitingAccounts.Add(data.Account);
                }
            }

            // The forced logoff check runs after the new enablements are set but while the ready
            // accounts are still in the waiting list.
            checkTradingInterfaceEnablementsForForcedLogoffCase();

            foreach (var account in waitingAccounts)
            {
                processAllEnablementsReady(account);
            }
        }

        private void processAdditionalOrderEnablementsReceived(int accountId)
        {
            AuthorizationProcessData data;
            // Accounts no longer waiting, such as revoked ones, are ignored.
            if (_waitingForInitialization.TryGetValue(accountId, out data))
            {
                _logger.Info("AccAuth: Applying Order & Instrument Enablements to account " + data.Account.AccountDisplayName);
                data.SetOrderInstrumentEnablementsReceived();
                if (data.AreAllEnablementsReceived)
                {
                    processAllEnablementsReady(data.Account);
                }
            }
        }

        private Dictionary<int, TradingInterfaceEnablements> readTradingInterfaceEnablementsFromCache(bool configuratorAllowed)
        {
            // Without a configurator the cache is not read, and every FCM then gets the default
            // from getEnablementFromDictionary.
            if (!configuratorAllowed)
            {
                return new Dictionary<int, TradingInterfaceEnablements>();
            }
            var entries = HashTableHelper.LoadHashtable(StorageType.CachedEnablements, TRADING_INTERFACE_ENABLEMENT_SECTION);
            try
            {
                // If any stored key or value has the wrong type, the cast throws and the whole
                // cache is treated as empty.
                return entries.Cast<DictionaryEntry>().ToDictionary(entry => (int) entry.Key, entry => (TradingInterfaceEnablements) entry.Value);
            }
            catch (InvalidCastException e)
            {
                _logger.Warn("Cannot read cached Trading Interface enablements: " + e.Message);
                return new Dictionary<int, TradingInterfaceEnablements>();
            }
        }

        private TradingInterfaceEnablements getEnablementFromDictionary(Dictionary<int, TradingInterfaceEnablements> cache, int fcmId)
        {
            TradingInterfaceEnablements result;
            if (cache.TryGetValue(fcmId, out result))
            {
                // In simple mode only the listed flags survive. ResponsiveDOMTrader and
                // DynamicDOMTrader are not listed, so DOM trader enablement is cleared and
                // OrderView is kept.
                if (_featureEnablementsManager.IsSimpleModeEnabled)
                {
                    result &= (TradingInterfaceEnablements.Obsolete0 | TradingInterfaceEnablements.Obsolete1 | TradingInterfaceEnablements.Obsolete2 |
                                TradingInterfaceEnablements.SkipNonFastClickConfirmations | TradingInterfaceEnablements.SkipNonDDTFastClickConfirmations |
                                TradingInterfaceEnablements.HeadsUp | TradingInterfaceEnablements.OrderView | TradingInterfaceEnablements.Obsolete7 | TradingInterfaceEnablements.PriceFastClick |
                                TradingInterfaceEnablements.BuySellFastClick | TradingInterfaceEnablements.SkipDDTFastClickConfirmations | TradingInterfaceEnablements.Obsolete13 |
                                TradingInterfaceEnablements.Obsolete14 | TradingInterfaceEnablements.Obsolete15);
                }
            }
            else
            {
                var configuratorAllowed = ComponentHome<ILocalConfigurator>.IsComponentConfigured();
                if (configuratorAllowed)
                {
                    _logger.Error("No Trading Interface enablements were found for FCM " + fcmId);
                }
                // A missing FCM gets None when a configurator exists, with an error logged, and
                // All otherwise.
                result = configuratorAllowed ? TradingInterfaceEnablements.None : TradingInterfaceEnablements.All;
            }
            return result;
        }
        #endregion //Enablements


        #region Authorization / Failover
        /// <summary>
        /// Helper that returns list of authorized account Ids
        /// </summary>
        /// <returns>List of authorized account Ids</returns>
        public IEnumerable<int> GetAuthorizedAccounts()
        {
            // Returns the live key collection of the authorized map, not a copy.
            return _authorizedAccounts.Keys;
        }

        /// <summary>
        /// Raised after an account finishes authorization in processAllEnablementsReady and after a
        /// revocation in processRemovedAuthorization.
        /// </summary>
        public event Action<IAccount> AccountAuthorizationChanged;

        private void updateAccountsListOnFailover(AccountData[] accountList)
        {
            _holdOnAccountDataRequestsForFailover = true;
            // The symmetric difference is only logged. For example, authorized {1,2,3} and
            // received {2,3,4} give {1,4}, which is two changes.
            var accountsReceivedOnFailover = new HashSet<int>(accountList.Select(data => data.AccountID));
            var symmetricMismatch = new HashSet<int>(_authorizedAccounts.Keys);
            symmetricMismatch.SymmetricExceptWith(accountsReceivedOnFailover);
            _logger.Info(string.Format("AccAuth: Received list of accounts on failover. {0} authorization changes need to process.", symmetricMismatch.Count));

            cancelAllAccountsBalancesAndPositionsRequests(); //if failover is in progress - account and position removal should be processed first to avoid mass calls later
            cancelNewAuthorizedAccountsRequest();
            // Currency requests stop during failover and resume in checkFailoverCompletion.
            _currencyRates.StopRequest();
            foreach (var accountData in accountList)
            {
                IAccount account;
                // Ids with no account object, or whose object is not authorized, are processed as
                // new; accounts already authorized are left alone.
                if (!_allAccountsByAccountId.TryGetValue(accountData.AccountID, out account) || !account.IsAuthorized)
                {
                    processNewAuthorization(accountData);
                }
            }

            var accountsDictionary = accountList.ToDictionary(data => data.AccountID, data => data);
            // ToList snapshots the ids because processRemovedAuthorization removes entries from
            // _authorizedAccounts inside the loop.
            foreach (var authorizedAccountId in _authorizedAccounts.Keys.Where(authorizedAccountId => !accountsDictionary.ContainsKey(authorizedAccountId)).ToList())
            {
                processRemovedAuthorization(authorizedAccountId);
            }

            checkTradingInterfaceEnablementsForForcedLogoffCase();
            // If no account is waiting, data and currency requests resume at once.
            checkFailoverCompletion();

        }

        private void checkFailoverCompletion()
        {
            // Completes only while the failover hold is set and no account is waiting. Both the
            // ready and the removal paths call this, so the last account to finish releases the
            // hold.
            if (!_holdOnAccountDataRequestsForFailover || _waitingForInitialization.Count != 0)
            {
                return;
            }

            _logger.Info("AccAuth: Request Balances & Positions + Currency Rates after failover.");
            _holdOnAccountDataRequestsForFailover = false;
            _currencyRates.RequestData();
            requestPositionsAndBalances();
        }

        private AccountImpl addAuthorizedAccount(AccountData accountData)
        {
            IAccount existingAccount;
            // Re-authorization reuses the existing object, refreshes its statement date from
            // PreviousCloseDate and puts it back in the authorized map.
            if (_allAccountsByAccountId.TryGetValue(accountData.AccountID, out existingAccount))
            {
                var internalAccount = (IAccountInternal) existingAccount;
                internalAccount.UpdateLastStatementDate(accountData.PreviousCloseDate);
                _authorizedAccounts[existingAccount.AccountId] = internalAccount;
                return (AccountImpl) existingAccount;
            }

            // Event handlers are attached only when an object is created, so reused objects are
            // not subscribed twice.
            var account = new AccountImpl(accountData, _localOrderRoutingSettings, _positionManager);
            _allAccountsByAccountId[account.AccountId] = account;
            _authorizedAccounts[account.AccountId] = account;
            account.Changed += BizCollectionBridge<IAccount>.ProcessAllBaseCollectionChanged;
            account.AccountDataCompleteChanged += processAccountDataCompleteChanged;
            account.PositionsDataCompleteChanged += processPositionsDataCompleteChanged;
            return account;
        }

        private void processNewAuthorization(AccountData accountData)
        {
            var account = addAuthorizedAccount(accountData);

            _logger.Info(string.Format("AccAuth: New account authorized. Starting initialization. {0}:{1} - {2}", account.FcmId, account.AccountId, account.AccountDisplayName));

            // addAuthorizedAccount has already run above, so a repeated authorization still
            // refreshes the account but starts no second initialization.
            if (_waitingForInitialization.ContainsKey(account.AccountId))
            {
                _logger.Warn(string.Format("AccAuth: Initialization for account {0} already in progress", account.AccountDisplayName));
                return;
            }
            var authorizationProcessData = new AuthorizationProcessData(account);
            _waitingForInitialization.Add(account.AccountId, authorizationProcessData);
            // A new FCM triggers a currency request unless failover is holding requests, in which
            // case checkFailoverCompletion requests rates.
            if (!_knownFcm.Contains(account.FcmId))
            {
                _knownFcm.Add(account.FcmId);
                if (!_holdOnAccountDataRequestsForFailover)
                {
                    _currencyRates.RequestData();
                }
            }

            // An FCM whose enablement is already known needs no query, so the interface half is
            // marked received at once.
            if (_tradingInterfaceEnablementsByFcms.ContainsKey(account.FcmId))
            {
                var enablement = _tradingInterfaceEnablementsByFcms[account.FcmId];
                _logger.Info(string.Format("AccAuth: Applying existing Trading Interface Enablement for fcm {0} to account {1}. Enablement {2}", account.FcmId, account.AccountDisplayName, enablement));
                authorizationProcessData.SetTradingInterfaceEnablementsReceived();
                account.SetTradingInterfaceEnablements(enablement);
            }
            else
            {
                requestAdditionalInterfaceEnablementsForFcm(account.FcmId);
            }

            // Order enablements are requested for every new account, and the callback is matched
            // through _waitingForInitialization.
            _orderEnablementProvider.RequestAdditionalEnablements(account, processAdditionalOrderEnablementsReceived);
        }

        private void processAllEnablementsReady(IAccountInternal account)
        {
            // Removed from the waiting list before checkFailoverCompletion below, so this account
            // can be the last one that releases a failover hold.
            _waitingForInitialization.Remove(account.AccountId);
            account.Initialize();
            _marginProvider.RequestMarginInfoForAccount(account);
            // The aggregates are marked incomplete until the new account's data arrives and
            // processPositionsDataCompleteChanged recomputes them.
            _allAccounts.DataComplete = false;
            _allMatchedPositionCollection.DataComplete = false;
            _allUnmatchedPositionCollection.DataComplete = false;
            ComponentHome<ISubscriptionManager>.GetComponent().ResetResolutionExceptionsList();

            // During failover the requests are skipped; checkFailoverCompletion later requests
            // balances and positions for all authorized accounts.
            if (!_holdOnAccountDataRequestsForFailover)
            {
                _logger.Info("AccAuth: Requesting Balances & Positions for account " + account.AccountDisplayName);
                _historicalBalanceQuery.RequestOneAccountData(account); //Request new account balance
                _positionManager.ProcessLoadingFromGatewayStarted(new[] {account});
                _currentDayFillQuery.RequestOneAccountDataDelayed(account, Configuration.PositionRequestDelay);
                _historicalPositionsQuery.RequestOneAccountDataDelayed(account, Configuration.PositionRequestDelay);
            }
            else
            {
                _logger.Info("AccAuth: Postpone requesting Balances & Positions for account " + account.AccountDisplayName + " due to failover.");
            }
            checkFailoverCompletion();
            onAccountAuthorizationChanged(account);
            BizCollectionBridge<IOrder>.AuthorizedAccountAdded(account.AccountId);
            _accountAthorizationNotifier.ProcessAccountAthorizationFinished(account);
        }

        private void processRemovedAuthorization(int accountId)
        {
            IAccountInternal account;
            // Ids that are not authorized are ignored, so a repeated removal does nothing.
            if (!_authorizedAccounts.TryGetValue(accountId, out account))
            {
                return;
            }
            account.RevokeAuthorization();
            _positionManager.RevokeAuthorization(account);
            _orderEnablementProvider.RevokeAuthorization(account);
            _historicalBalanceQuery.CancelOneAccountDataRequest(accountId);
            _currentDayFillQuery.CancelOneAccountDataRequest(accountId);
            _historicalPositionsQuery.CancelOneAccountDataRequest(accountId);

            _authorizedAccounts.Remove(accountId);
            _waitingForInitialization.Remove(accountId);

            _marginProvider.RemoveMarginInfo(account);
            _accountAthorizationNotifier.ProcessAccountRemovalFinished(account);

            //The following block cancel pending request for additional interface enablements if it was the last authorized account for the FCM.
            if (_waitingForInitialization.All(pair => pair.Value.Account.FcmId != account.FcmId))
            {
                // The message id is looked up only when a pending timer was actually removed; a
                // default pair has Guid.Empty as its key.
                if (PendingCalls.Remove(composeKeyForInterfaceEnablementsRequest(account.FcmId)) != null)
                {
                    var messageKey = _requestedTradingInterfaceEnablements.FirstOrDefault(pair => pair.Value == account.FcmId);
                    if (messageKey.Key != Guid.Empty)
                    {
                        _requestedTradingInterfaceEnablements.Remove(messageKey.Key);
                    }
                }
                // The FCM and its enablement are forgotten only when no authorized account still
                // belongs to it.
                if (_authorizedAccounts.All(pair => pair.Value.FcmId != account.FcmId))
                {
                    _knownFcm.Remove(account.FcmId);
                    _tradingInterfaceEnablementsByFcms.Remove(account.FcmId);
                }
            }

            onAccountAuthorizationChanged(account);
            checkFailoverCompletion();
        }

        private void onAccountAuthorizationChanged(IAccountInternal account)
        {
            // The delegate is copied first, so the null check and the invocation use the same
            // handler list.
            var authorizationChanged = AccountAuthorizationChanged;
            if (authorizationChanged != null)
            {
                authorizationChanged(account);
            }
        }

        private void checkTradingInterfaceEnablementsForForcedLogoffCase()
        {
            // The check waits while any account still lacks its interface enablement, so a pending
            // account cannot cause a logoff.
            if (_waitingForInitialization.Values.Any(data => !data.IsTradingInterfaceEnablementsReceived))
            {
                return;
            }
            // With no account enabled for any supported interface, logoff is forced; otherwise
            // each interface is checked separately.
            if (GetAccountForTradingInterface(supportedInterfaces, false) == null)
            {
                _logger.Info("AccAuth: There are no accounts enabled to trade by DT or OT. Logoff forced.");
                _accountAthorizationNotifier.ProcessForcedLogoff();
            }
            else
            {
                checkOrderPlacementInterfaceStillEnabled();
            }
        }

        private void checkOrderPlacementInterfaceStillEnabled()
        {
            // With allInterfaces false, the DOM trader counts as lost only if no account has
            // either DOM flag.
            var domTraderEnablementLost = GetAccountForTradingInterface(TradingInterfaceEnablements.DynamicDOMTrader | TradingInterfaceEnablements.ResponsiveDOMTrader, false) == null;
            var ordertTicketEnablementLost = GetAccountForTradingInterface(TradingInterfaceEnablements.OrderView, false) == null;

            // Notifies only for a loss that has not been reported. For example, DOM lost first
            // gives (true, false); a later order ticket loss then sends (true, true).
            if (((domTraderEnablementLost && !_notificationSentDomTraderUnavailable) || (ordertTicketEnablementLost && !_notificationSentOrderTicketUnavailable)))
            {
                _notificationSentDomTraderUnavailable |= domTraderEnablementLost;
                _notificationSentOrderTicketUnavailable |= ordertTicketEnablementLost;
                _logger.Info(string.Format("AccAuth: There are no accounts enabled to trade by: {0} {1}", domTraderEnablementLost ? "DomTrader" : string.Empty,
                    ordertTicketEnablementLost ? "OrderTicket" : string.Empty));
                _accountAthorizationNotifier.ProcessNoEnablementsForOrderPlacementInterfaces(domTraderEnablementLost, ordertTicketEnablementLost);
            }
            // Flags are cleared when the interface is available again, so a later loss notifies
            // again.
            _notificationSentDomTraderUnavailable &= domTraderEnablementLost;
            _notificationSentOrderTicketUnavailable &= ordertTicketEnablementLost;
        }
        #endregion Authorization / Failover
    }
}
