/*
 * Collects four kinds of enablements from the gateway and answers trading, order-type, price-scale
 * and market-data questions from them. Four controllers fetch allowed instruments per account,
 * order placement per FCM, market data and contract root settings. Their instrument and order
 * results are merged into one per-account set. RequestInitialEnablements resets all state, starts
 * the controllers and arms a timer in PendingCalls. Each received chunk re-arms that timer, and
 * once every controller completes, the merge runs and the initial callback and DataCompleteChanged
 * fire. RequestAdditionalEnablements sends gateway queries for a single account, tracked in shared
 * dictionaries, and merges once both the instrument and the order side are present. Start must
 * subscribe to the controller events before any request, and Stop clears state and unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements.Responses;
using QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using QUAREVIA.Trader.Domain.Instruments.SymbolEnablement;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using Microsoft.Practices.ObjectBuilder2;
using Unity;
using QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement.EnablementController;

namespace QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement
{
    /// <summary>
    /// Symbol-level queries (ISymbolEnablementProvider) and account-level queries
    /// (IOrderEnablementProvider) both read the same merged set and caches, so a reset through
    /// StopRequestsAndClearData affects both.
    /// </summary>
    internal sealed class OrderEnablementProviderImpl : IRunnableComponent, ISymbolEnablementProvider, IOrderEnablementProvider
    {
        /// <summary>
        /// Seconds the initial request may go without a chunk before
        /// processInitialEnablementsTimeout falls back to cache; every chunk re-arms this timer.
        /// </summary>
        private const int ENABLEMENTS_SUBREQUEST_TIMEOUT = 60;
        /// <summary>
        /// Seconds an additional account's instrument and order queries get together before
        /// processAdditionalEnablementsTimeout turns the account into an allow-everything account.
        /// </summary>
        private const int ADDITIONAL_ENABLEMENTS_TIMEOUT = 30;
        /// <summary>
        /// Hard cap on the initial request, 60 * 3 = 180 seconds; chunks re-arm the 60-second timer
        /// only until this deadline is reached.
        /// </summary>
        private const int ENABLEMENTS_TOTAL_TIMEOUT = ENABLEMENTS_SUBREQUEST_TIMEOUT * 3;

        /// <summary>
        /// Key of the initial-request timer in PendingCalls, and prefix of every per-account timer
        /// key built by getPendingCallsKeyForAccount.
        /// </summary>
        private readonly Guid _enablementsCallbackGuid = Guid.NewGuid();
        private Action _initialEnablementsReadyCallback;
        /// <summary>
        /// Shared by all additional-account requests; each RequestAdditionalEnablements call
        /// overwrites it, so the latest callback receives completions for every account still in
        /// flight.
        /// </summary>
        private Action<int> _additionalEnablementsReadyCallback;

        /// <summary>
        /// UTC moment set to now plus ENABLEMENTS_TOTAL_TIMEOUT; enablementsChunkReceived re-arms
        /// the timer only before it.
        /// </summary>
        private DateTime _enablementsRequestTimeoutEnd;
        private readonly ILogger _logger;
        private readonly IGatewaySession _gatewaySession;
        /// <summary>
        /// Merged instrument plus order enablements, looked up by account id and symbol; filled by
        /// mergeAllowedInstrumentAndOrderEnablements or completeProcessingAccount.
        /// </summary>
        private readonly InstrumentEnablementsSet _mergedEnablementsByAccount = InstrumentEnablementsSet.CreateInstrumentEnablementsSetByAccountId();
        private readonly AllowedInstrumentEnablementsController _allowedInstrumentEnablementsController = new AllowedInstrumentEnablementsController();
        private readonly OrderPlacementEnablementsController _orderPlacementEnablementsController = new OrderPlacementEnablementsController();
        private readonly AllowedMarketDataEnablementsController _allowedMarketDataEnablementsController = new AllowedMarketDataEnablementsController();
        private readonly ContractRootSettingsEnablementsController _contractRootSettingsEnablementsController = new ContractRootSettingsEnablementsController();
        /// <summary>
        /// Positive cache of price scales per symbol; only StopRequestsAndClearData empties it.
        /// </summary>
        private readonly Dictionary<string, int> _priceScaleBySymbolCache = new Dictionary<string, int>();
        /// <summary>
        /// Negative cache of symbols with no enablement; it is cleared whenever new enablements are
        /// merged, because such a symbol may then have a price scale.
        /// </summary>
        private readonly HashSet<string> _noPriceScaleSymbolsCache = new HashSet<string>();
        /// <summary>
        /// In-flight additional queries, where the sign of the key tells the kind: the positive
        /// AccountId maps to an instrument query and the negated FcmId maps to an order query
        /// shared by all accounts of that FCM.
        /// </summary>
        private readonly Dictionary<int, GatewayQueryCommand> _activeCommands = new Dictionary<int, GatewayQueryCommand>();
        /// <summary>
        /// Chunks collected so far for each in-flight query, using the same signed keys as
        /// _activeCommands; the list is kept until both sides are complete.
        /// </summary>
        private readonly Dictionary<int, List<InstrumentEnablement>> _commandResults = new Dictionary<int, List<InstrumentEnablement>>();

        [InjectionConstructor]
        public OrderEnablementProviderImpl([Dependency("GatewaySession")] IGatewaySession gatewaySession,
                                       [Dependency("Logger")] ILogger logger)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(gatewaySession, "gatewaySession");
            QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");

            _gatewaySession = gatewaySession;
            _logger = logger;
        }

        #region Public Methods

        public string GetBaseSymbol(string symbol)
        {
            return RequestedSymbolsCache.GetBaseSymbol(symbol);
        }

        public string GetBaseSymbolForPreferences(string symbol)
        {
            return RequestedSymbolsCache.GetBaseSymbolForPreferences(symbol);
        }

        public bool IsInstrumentEnabledForRealtimeQuotes(InstrumentMetadata metadata)
        {
            return _allowedMarketDataEnablementsController.IsInstrumentEnabledForRealtimeQuotes(metadata);
        }

        public bool IsInstrumentEnabledForDom(InstrumentMetadata metadata)
        {
            return _allowedMarketDataEnablementsController.IsInstrumentEnabledForDom(metadata);
        }

        public bool IsInstrumentEnabledForDelayedData(InstrumentMetadata metadata)
        {
            return _allowedMarketDataEnablementsController.IsInstrumentEnabledForDelayedData(metadata);
        }

        public bool IsSymbolEnabledForTrading(string symbol)
        {
            // If any account has generated allow-everything enablements, every symbol counts as
            // tradable without a lookup.
            return _allowedInstrumentEnablementsController.GeneratedAccounts.Count > 0 || getEnablement(symbol) != null;
        }

        public bool IsSymbolEnabledForTrading(int accountId, string symbol)
        {
            // A generated account allows every symbol; otherwise a merged enablement for that
            // account and symbol must exist.
            return _allowedInstrumentEnablementsController.GeneratedAccounts.Contains(accountId) || getEnablement(accountId, symbol) != null;
        }

        public ContractEnablement GetContractEnablement(int accountId, string symbol)
        {
            InstrumentEnablement enablement = getEnablement(accountId, symbol);
            if (enablement != null)
            {
                return enablement.GetCachedContractEnablement();
            }

            // With no enablement, the answer depends only on whether the account was marked
            // generated after a timeout or a broken query.
            return _allowedInstrumentEnablementsController.GeneratedAccounts.Contains(accountId)
                       ? ContractEnablement.AllowEverything
                       : ContractEnablement.DisallowEverything;
        }

        public bool IsEverythingAllowedForTrading(int accountId)
        {
            return _allowedInstrumentEnablementsController.GeneratedAccounts.Contains(accountId);
        }

        public int? GetPriceScaleFromEnablements(string symbol)
        {
            // Answers repeat lookups from cache, because getEnablement(symbol) scans every
            // authorized account.
            if (_priceScaleBySymbolCache.ContainsKey(symbol))
                return _priceScaleBySymbolCache[symbol];

            if (_noPriceScaleSymbolsCache.Contains(symbol))
                return null;

            // The scale comes from the first authorized account that has the symbol, in the order
            // GetAuthorizedAccounts returns them.
            InstrumentEnablement enablement = getEnablement(symbol);
            if (enablement != null)
            {
                _priceScaleBySymbolCache[symbol] = enablement.PriceScale;
                return enablement.PriceScale;
            }
            
            _noPriceScaleSymbolsCache.Add(symbol);
            return null;
        }

        public IList<string> GetTradableInstruments(int[] accountIdList)
        {
            // A single account needs no cross-account de-duplication.
            if (accountIdList.Length == 1)
            {
                int accounIdToSelect = accountIdList[0];
                return _mergedEnablementsByAccount.Values.Where(enablement => enablement.AccountId == accounIdToSelect).
                    Select(enablement => enablement.Symbol).ToList();
            }

            // ToDictionary serves as a lookup set; a repeated account id in the array makes it
            // throw ArgumentException.
            Dictionary<int, int> idList = accountIdList.ToDictionary(accountId => accountId);
            IEnumerable<string> list = _mergedEnablementsByAccount.Values.Where(enablement => idList.ContainsKey(enablement.AccountId)).
                    Select(enablement => enablement.Symbol);
            // Several accounts can list the same symbol, so Distinct leaves one copy of each.
            return list.Distinct().ToList();
        }

        public bool IsSpeculationTypeAllowed(string symbol)
        {
            ContractRootSetting rootSetting = _contractRootSettingsEnablementsController.GetContractRootSettingForSymbol(symbol);
            // A symbol without a root setting is treated as not allowing speculation type.
            return rootSetting == null ? false : rootSetting.SpeculationTypeAllowed;
        }

        #endregion

        private InstrumentEnablement getEnablement(int accountId, string symbol)
        {
            // Looks up the base symbol first, then the alternative name that RequestedSymbolsCache
            // holds for that base symbol, if there is one.
            string baseSymbol = GetBaseSymbol(symbol);
            InstrumentEnablement enablement;
            if (!_mergedEnablementsByAccount.TryGetValue(accountId, baseSymbol, out enablement))
            {
                string alternativeName = RequestedSymbolsCache.GetAlternativeName(baseSymbol);
                if (!string.IsNullOrEmpty(alternativeName))
                {
                    _mergedEnablementsByAccount.TryGetValue(accountId, alternativeName, out enablement);
                }
            }
            return enablement;
        }

        private InstrumentEnablement getEnablement(string symbol)
        {
            // Returns the first authorized account's match; null if no account has the symbol
            // under either name.
            foreach (int accountId in ComponentHome<IAccountManager>.GetComponent().GetAuthorizedAccounts())
            {
                InstrumentEnablement enablement = getEnablement(accountId, symbol);
                if (enablement != null)
                {
                    return enablement;
                }
            }
            return null;
        }

        public event Action DataCompleteChanged;
        public event Action EnablementsChanged;

        public bool DataComplete
        {
            get
            {
                // True only once all four controllers report completion, whether from the gateway
                // or restored from cache.
                return _allowedInstrumentEnablementsController.IsCompleted
                    && _orderPlacementEnablementsController.IsCompleted
                    && _allowedMarketDataEnablementsController.IsCompleted
                    && _contractRootSettingsEnablementsController.IsCompleted;
            }
        }

        private void onEnablementsChanged()
        {
            // The handler list is copied to a local, so a handler removed between the check and
            // the call cannot cause a null invocation.
            var onEnablementsChanged = EnablementsChanged;
            if (onEnablementsChanged != null)
            {
                onEnablementsChanged();
            }
        }

        #region Initial Enablements

        public void RequestInitialEnablements(Action enablementsReadyCallback)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(enablementsReadyCallback, "enablementsAvailableCallback");

            // Cancels commands and timers left from a previous request and empties all caches, so
            // stale enablements cannot mix with new ones.
            StopRequestsAndClearData();

            _initialEnablementsReadyCallback = enablementsReadyCallback;
            _enablementsRequestTimeoutEnd = DateTime.UtcNow.AddSeconds(ENABLEMENTS_TOTAL_TIMEOUT);
            _allowedMarketDataEnablementsController.RequestEnablements();

            IList<IAccount> accountList = ComponentHome<IAccountManager>.GetComponent().GetAccountList().ToList();
            _allowedInstrumentEnablementsController.RequestEnablements(accountList.Select(a => a.AccountId));
            // Order placement enablements are per FCM, and several accounts can share one FCM, so
            // each FCM is requested once.
            _orderPlacementEnablementsController.RequestEnablements(accountList.Select(a => a.FcmId).Distinct());
            _contractRootSettingsEnablementsController.RequestEnablements();
            // First 60-second timer; enablementsChunkReceived replaces it under the same key as
            // data arrives.
            PendingCalls.Add(_enablementsCallbackGuid, new Action(processInitialEnablementsTimeout), Synchronizer.Context, new object[0], ENABLEMENTS_SUBREQUEST_TIMEOUT);
        }

        public void StopRequestsAndClearData()
        {
            PendingCalls.Remove(_enablementsCallbackGuid);
            foreach (var commandPair in _activeCommands)
            {
                commandPair.Value.Cancel();
                IAccount account = commandPair.Value.Account;
                if (commandPair.Key > 0)
                {// Instruments Enablements command is stored under positive accountId key
                    _logger.Info("AccAuth: Cancel instrument enablements request for account: " + account.AccountId);
                    // Only instrument queries own a per-account timer; order queries have none to
                    // remove.
                    PendingCalls.Remove(getPendingCallsKeyForAccount(account));
                }
                else
                {// Orders Enablements command is stored under negative FcmId key
                    _logger.Info("AccAuth: Cancel order enablements request for fcm: " + account.FcmId);
                }
            }
            _activeCommands.Clear();

            _commandResults.Clear();
            _mergedEnablementsByAccount.Clear();
            _allowedInstrumentEnablementsController.Reset();
            // GeneratedAccounts is cleared explicitly here as well as through Reset, so the
            // allow-everything accounts do not carry over into the next session.
            _allowedInstrumentEnablementsController.GeneratedAccounts.Clear();
            _allowedMarketDataEnablementsController.Reset();
            _orderPlacementEnablementsController.Reset();
            _contractRootSettingsEnablementsController.Reset();
            // Clears the shared symbol-name cache that GetBaseSymbol and the alternative-name
            // lookup depend on.
            RequestedSymbolsCache.Clear();
            _priceScaleBySymbolCache.Clear();
            _noPriceScaleSymbolsCache.Clear();
        }

        #endregion

        #region Enablements For Additional Accounts

        public void RequestAdditionalEnablements(IAccount account, Action<int> callback)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(account, "account");
            QUAREVIAUtils.VerifyArgumentNotNull(callback, "callback");

            _logger.Info(string.Format("AccAuth: Processing RequestAdditionalEnablements for account {0}.", account.AccountDisplayName));

            // A second request for the same account is refused, since the account-id key can hold
            // only one command.
            if (_activeCommands.ContainsKey(account.AccountId))
            {// Another Instrument Enablements request for this account is being active
                _logger.Error(string.Format("AccAuth: Getting enablements for account {0} already in progress.", account.AccountDisplayName));
                return;
            }

            if (_allowedInstrumentEnablementsController.Enablements.Contains(account.AccountId))
            {// Instrument Enablements have been already received
                _logger.Error(string.Format("AccAuth: Account {0} already has Instrument Enablements.", account.AccountDisplayName));
                return;
            }

            _additionalEnablementsReadyCallback = callback;

            // An order query is needed only when the account's FCM has no real order enablements
            // yet.
            if (!_orderPlacementEnablementsController.Enablements.Contains(account.FcmId))
            {
                _logger.Info(string.Format("AccAuth: No Order enablement found for fcm {0} to apply to {1}", account.FcmId, account.AccountDisplayName));
                // Removing the FCM from GeneratedFcms makes completion wait for real order data
                // instead of enabling every order type.
                _orderPlacementEnablementsController.GeneratedFcms.Remove(account.FcmId);
                GatewayQueryCommand command;
                // Another account of the same FCM already asked for order enablements; this
                // account waits on that shared query.
                if (_activeCommands.TryGetValue(-account.FcmId, out command))
                {
                    _logger.Info(string.Format("AccAuth: Order enablement for fcm {0} already requested by account {1}", account.FcmId, command.Account.AccountDisplayName));
                }
                else
                {
                    // With the testing flag set, processing is posted to Synchronizer.Context and
                    // runs later; otherwise the gateway callback processes the response directly.
                    Action<IAccount, S2CQueryResponse> dataProcessor = EnablementsRequestTestingParameters.DelayedOrderEnablements
                        ? new Action<IAccount, S2CQueryResponse>((a, r) => Synchronizer.Context.Post(state => processAdditionalOrderEnablements(a, r), null))
                        : processAdditionalOrderEnablements;

                    _logger.Info(string.Format("AccAuth: Requesting Order enablement for fcm {0}, account {1}", account.FcmId, account.AccountDisplayName));
                    var orderQuery = GatewayQueryCommand.ForOrderEnablements(account, dataProcessor);
                    _activeCommands.Add(-account.FcmId, orderQuery);
                    _gatewaySession.ExecuteCommand(orderQuery);
                }
            }

            var processTimeoutAction = new Action<int>(processAdditionalEnablementsTimeout);
            // The per-account timer is armed before the instrument query is sent and receives the
            // account id as its argument.
            PendingCalls.Add(getPendingCallsKeyForAccount(account), processTimeoutAction, Synchronizer.Context, new object[] { account.AccountId }, ADDITIONAL_ENABLEMENTS_TIMEOUT);
            _logger.Info(string.Format("AccAuth: Requesting Instrument enablement for accountId {0}, account {1}", account.AccountId, account.AccountDisplayName));
            var enablementsQuery = GatewayQueryCommand.ForInstrumentEnablements(account, processAdditionalInstrumentEnablements);
            _activeCommands.Add(account.AccountId, enablementsQuery);
            _gatewaySession.ExecuteCommand(enablementsQuery);
        }

        private string getPendingCallsKeyForAccount(IAccount account)
        {
            // For account 42 the key is this instance's Guid text followed by "_account_42".
            return _enablementsCallbackGuid + "_account_" + account.AccountId;
        }

        private void processAdditionalEnablementsTimeout(int accountId)
        {
            // Returns without action if the query already completed, was revoked or failed, since
            // those paths remove the account's command.
            if (!_activeCommands.ContainsKey(accountId))
            {
                return;
            }
            var account = ComponentHome<IAccountManager>.GetComponent().GetAccount(accountId);

            _logger.Warn(string.Format("AccAuth: Timeout while getting Instrument / Order enablements for account {0}.", account.AccountDisplayName));
            // These two checks only log which side was missing; the fallback below is the same in
            // both cases.
            if (!_orderPlacementEnablementsController.Enablements.Contains(account.FcmId))
            {
                _logger.Warn(string.Format("AccAuth: Still no Order enablements for fcm {0}, account {1}.", account.FcmId, account.AccountDisplayName));
            }

            if (!_allowedInstrumentEnablementsController.Enablements.Contains(account.AccountId))
            {
                _logger.Warn(string.Format("AccAuth: Still no Instrument enablements for accountId {0}, account {1}.", account.AccountId, account.AccountDisplayName));
            }

            _activeCommands[accountId].Cancel();
            _activeCommands.Remove(accountId);
            _commandResults.Remove(accountId);
            // Discards any instrument enablements already received, so the account is served only
            // as generated.
            _allowedInstrumentEnablementsController.Enablements.Remove(accountId);

            // Runs after this account's command is removed, so the account no longer counts as
            // waiting for its FCM's order query.
            stopOrderEnablementsRequestIfNoOneNeedIt(account.FcmId);

            // From now on every symbol is tradable for this account and GetContractEnablement
            // returns AllowEverything.
            _allowedInstrumentEnablementsController.GeneratedAccounts.Add(accountId);
            _additionalEnablementsReadyCallback(accountId);
        }

        private void processAdditionalInstrumentEnablements(IAccount account, S2CQueryResponse response)
        {
            // With this testing flag, responses are dropped, leaving the account to the timeout
            // path.
            if (EnablementsRequestTestingParameters.IgnoreAdditionalInstrumentEnablements)
            {
                return;
            }
            _logger.Info(string.Format("AccAuth: Instrument enablements for account {0} received.{1}", account.AccountDisplayName, (response.IsLastChunk() ? " Last chunk." : string.Empty)));
            if (response.IsQueryManagerBroken || EnablementsRequestTestingParameters.BrokenAdditionalInstrumentEnablements)
            {
                // A broken query manager ends the account at once with generated enablements
                // instead of waiting for the timeout.
                queryManagerBrokenForInstrumentEnablementsRequest(account);
                return;
            }

            var currentResponse = new AccountInstrumentsResponse(response.DList);

            var receivedInstrumentEnablements = currentResponse.GetData();
            List<InstrumentEnablement> storedInstrumentEnablements;
            // Chunks are accumulated under the account id until the last one arrives.
            if (!_commandResults.TryGetValue(account.AccountId, out storedInstrumentEnablements))
            {
                storedInstrumentEnablements = new List<InstrumentEnablement>();
                _commandResults.Add(account.AccountId, storedInstrumentEnablements);
            }

            storedInstrumentEnablements.AddRange(receivedInstrumentEnablements);

            if (!response.IsLastChunk())
            {
                return;
            }

            // The full list goes to the controller; the order handlers later test that
            // controller's Enablements for the account to learn that instrument data arrived.
            _allowedInstrumentEnablementsController.AmendAndDumpToCache(account.AccountId, storedInstrumentEnablements);
            // Completes only if the FCM has real or generated order enablements; otherwise the
            // list stays in _commandResults for the order handler to pick up.
            if (_orderPlacementEnablementsController.Enablements.Contains(account.FcmId) || _orderPlacementEnablementsController.GeneratedFcms.Contains(account.FcmId))
            {
                completeProcessingAccount(account, storedInstrumentEnablements);
            }
            else
            {
                _logger.Info("AccAuth: Still waiting for Order enablements for account " + account.AccountDisplayName);
            }
        }

        private void queryManagerBrokenForInstrumentEnablementsRequest(IAccount account)
        {
            _logger.Error(string.Format("AccAuth: Failed to request Instrument Enablements for account {0}. QM is broken", account.AccountDisplayName));
            // Marks application-level communication errors on the connection monitor.
            ComponentHome<IConnectionStatusMonitor>.GetComponent().HasApplicationLevelCommunicationErrors = true;

            // Same fallback as the timeout: cancel the timer and query, discard partial data, mark
            // the account generated and notify.
            PendingCalls.Remove(getPendingCallsKeyForAccount(account));
            _activeCommands[account.AccountId].Cancel();
            _activeCommands.Remove(account.AccountId);
            // Called after this account's command is removed, so the order query is cancelled only
            // if no other account still waits on it.
            stopOrderEnablementsRequestIfNoOneNeedIt(account.FcmId);
            _commandResults.Remove(account.AccountId);
            _mergedEnablementsByAccount.Remove(account.AccountId);
            _allowedInstrumentEnablementsController.GeneratedAccounts.Add(account.AccountId);
            _additionalEnablementsReadyCallback(account.AccountId);
            onEnablementsChanged();
        }

        private void stopOrderEnablementsRequestIfNoOneNeedIt(int fcmId)
        {
            // Nothing to stop if no order query is in flight for this FCM.
            if (!_activeCommands.ContainsKey(-fcmId))
                return;
            // Keeps the order query while any instrument query, a positive key, belongs to an
            // account of the same FCM.
            if (_activeCommands.Any(pair => pair.Key > 0 && pair.Value.Account.FcmId == fcmId))
                return;

            _logger.Info(string.Format("AccAuth: Cancel Order Enablements request for fcm {0}. No accounts waiting it", fcmId));
            _activeCommands[-fcmId].Cancel();
            _activeCommands.Remove(-fcmId);
            // Drops any order enablements stored for the FCM, so a later request for an account of
            // this FCM issues a new order query.
            _orderPlacementEnablementsController.Enablements.Remove(fcmId);
            _commandResults.Remove(-fcmId);
        }

        private void processAdditionalOrderEnablements(IAccount account, S2CQueryResponse response)
        {
            if (EnablementsRequestTestingParameters.IgnoreAdditionalOrderEnablements)
            {
                return;
            }
            _logger.Info(string.Format("AccAuth: Order enablements for fcm {0} received, as it was requested for account {1}.{2}",
                account.FcmId, account.AccountDisplayName, (response.IsLastChunk() ? " Last chunk." : string.Empty)));
            if (response.IsQueryManagerBroken || EnablementsRequestTestingParameters.BrokenAdditionalOrderEnablements)
            {
                queryManagerBrokenForOrderEnablementsRequest(account);
                return;
            }
            var currentResponse = new OrderEnablementsResponse(response.DList);

            var receivedOrderEnablements = currentResponse.GetData();
            List<InstrumentEnablement> storedOrderEnablements;
            // Order chunks are stored under the negated FCM id, apart from instrument chunks under
            // account ids.
            if (!_commandResults.TryGetValue(-account.FcmId, out storedOrderEnablements))
            {
                storedOrderEnablements = new List<InstrumentEnablement>();
                _commandResults.Add(-account.FcmId, storedOrderEnablements);
            }

            storedOrderEnablements.AddRange(receivedOrderEnablements);

            if (!response.IsLastChunk())
            {
                return;
            }

            // With complete order data, the FCM's query and collected chunks are no longer needed.
            _orderPlacementEnablementsController.AmendAndDumpToCache(account.FcmId, storedOrderEnablements);
            _commandResults.Remove(-account.FcmId);
            _activeCommands.Remove(-account.FcmId);
            
            // ToList takes a snapshot first, because completeProcessingAccount removes entries
            // from _activeCommands and changing a dictionary during enumeration would throw.
            foreach (var accountCommands in _activeCommands.Where(item => item.Key > 0 && item.Value.Account.FcmId == account.FcmId).ToList())
            {
                IAccount accountWhichWaitForOrders = accountCommands.Value.Account;
                if (_allowedInstrumentEnablementsController.Enablements.Contains(accountWhichWaitForOrders.AccountId))
                {
                    // These are the instrument chunks left in _commandResults when the instrument
                    // side finished before the order side.
                    var storedInstrumentEnablements = _commandResults[accountWhichWaitForOrders.AccountId];
                    completeProcessingAccount(accountWhichWaitForOrders, storedInstrumentEnablements);
                }
                else
                {
                    _logger.Info("AccAuth: Still waiting for Instrument Enablements for account " + account.AccountDisplayName);
                }
            }
        }

        private void queryManagerBrokenForOrderEnablementsRequest(IAccount account)
        {
            _logger.Error(string.Format("AccAuth: Failed to request Order Enablements for account {0}. QM is broken", account.AccountDisplayName));
            ComponentHome<IConnectionStatusMonitor>.GetComponent().HasApplicationLevelCommunicationErrors = true;
            // Marks the FCM as generated, so completion enables every order type for its accounts
            // instead of copying per-symbol order data.
            _orderPlacementEnablementsController.GeneratedFcms.Add(account.FcmId);
            _commandResults.Remove(-account.FcmId);
            _activeCommands.Remove(-account.FcmId);

            // ToList snapshot for the same reason as in processAdditionalOrderEnablements:
            // completing an account removes its entry during the loop.
            foreach (var accountCommands in _activeCommands.Where(item => item.Key > 0 && item.Value.Account.FcmId == account.FcmId).ToList())
            {
                IAccount accountWhichWaitForOrders = accountCommands.Value.Account;
                if (_allowedInstrumentEnablementsController.Enablements.Contains(accountWhichWaitForOrders.AccountId))
                {// Instrument Enablements for account arrived earlier
                    _logger.Warn("AccAuth: There are Instrument Enablements, but Order Enablements are generated for" + account.AccountDisplayName);
                    var storedInstrumentEnablements = _commandResults[accountWhichWaitForOrders.AccountId];
                    completeProcessingAccount(accountWhichWaitForOrders, storedInstrumentEnablements);
                }
                else
                {
                    _logger.Info("AccAuth: Order Enablements set as Generated. Waiting for Instrument Enablements for account " + account.AccountDisplayName);
                }
            }
        }

        private void completeProcessingAccount(IAccount account, ICollection<InstrumentEnablement> instrumentEnablements)
        {
            _logger.Info("AccAuth: Order & Instrument enablements available for account " + account.AccountDisplayName);
            // Both sides are present, so the timer, command and collected chunks for the account
            // are released.
            PendingCalls.Remove(getPendingCallsKeyForAccount(account));
            _activeCommands.Remove(account.AccountId);
            _commandResults.Remove(account.AccountId);

            foreach (InstrumentEnablement instrumentEnablement in instrumentEnablements)
            {
                // A generated FCM enables all order types; otherwise order flags are copied per
                // symbol, and a symbol without an order enablement keeps the flags it arrived
                // with.
                if (_orderPlacementEnablementsController.GeneratedFcms.Contains(account.FcmId))
                {
                    instrumentEnablement.SetAllOrdersEnabled();
                }
                else
                {
                    InstrumentEnablement orderEnablement;
                    if (_orderPlacementEnablementsController.Enablements.TryGetValue(account.FcmId, instrumentEnablement.Symbol, out orderEnablement))
                    {
                        instrumentEnablement.CopyEnabledOrdersFrom(orderEnablement);
                    }
                }
                _mergedEnablementsByAccount.AddOrUpdate(instrumentEnablement);
            }
            _logger.Info(string.Format("AccAuth: Order & Instrument enablements processing completed for account {0}. {1} symbols available.", account.AccountDisplayName, instrumentEnablements.Count));
            _additionalEnablementsReadyCallback(account.AccountId);
            // Newly merged symbols may now have a price scale, so earlier misses are forgotten.
            _noPriceScaleSymbolsCache.Clear();
            onEnablementsChanged();
        }

        public void RevokeAuthorization(IAccount account)
        {
            _logger.Info(string.Format("AccAuth: Processing RevokeAuthorization by Enablement Provider for account {0}.", account.AccountDisplayName));
            // A request still in flight is cancelled along with its timer, and the FCM's order
            // query is stopped if no other account needs it.
            if (_activeCommands.ContainsKey(account.AccountId))
            {
                _activeCommands[account.AccountId].Cancel();
                _activeCommands.Remove(account.AccountId);
                stopOrderEnablementsRequestIfNoOneNeedIt(account.FcmId);
                PendingCalls.Remove(getPendingCallsKeyForAccount(account));
            }

            // Drops every trace of the account, including its generated status, so nothing is
            // allowed for it afterwards.
            _allowedInstrumentEnablementsController.Enablements.Remove(account.AccountId);
            _commandResults.Remove(account.AccountId);
            _mergedEnablementsByAccount.Remove(account.AccountId);
            _allowedInstrumentEnablementsController.GeneratedAccounts.Remove(account.AccountId);
            onEnablementsChanged();
        }

        #endregion

        private void processInitialEnablementsTimeout()
        {
            // Reached when the chunk timer expires before every controller completes.
            _logger.Warn("Timeout while receiving enablements from Gateway. Enablements will be loaded from cache.");

            ComponentHome<IConnectionStatusMonitor>.GetComponent().HasApplicationLevelCommunicationErrors = true;

            // Only incomplete controllers restore from cache; those that completed keep their
            // gateway data.
            if (!_orderPlacementEnablementsController.IsCompleted)
                _orderPlacementEnablementsController.RestoreFromCache();

            if (!_allowedMarketDataEnablementsController.IsCompleted)
                _allowedMarketDataEnablementsController.RestoreFromCache();

            if (!_allowedInstrumentEnablementsController.IsCompleted)
                _allowedInstrumentEnablementsController.RestoreFromCache();

            if (!_contractRootSettingsEnablementsController.IsCompleted)
                _contractRootSettingsEnablementsController.RestoreFromCache();
        }

        private void enablementsChunkReceived()
        {
            DateTime now = DateTime.UtcNow;
            // After the total deadline, the timer is not re-armed, so a stream of chunks cannot
            // extend the wait past 180 seconds.
            if (now < _enablementsRequestTimeoutEnd)
            {
                PendingCalls.Remove(_enablementsCallbackGuid);
                // The new timeout is the remaining time, capped at 60; for example, with 29.2
                // seconds left, Ceiling gives 30 and Min(60, 30) is 30.
                int timeout = Math.Min(ENABLEMENTS_SUBREQUEST_TIMEOUT, (int)Math.Ceiling((_enablementsRequestTimeoutEnd - now).TotalSeconds));
                PendingCalls.Add(_enablementsCallbackGuid, new Action(processInitialEnablementsTimeout), Synchronizer.Context, new object[0], timeout);
            }
        }

        private void enablementsReceived()
        {
            // The merge needs both instrument and order data; this handler runs again as each
            // controller completes.
            if (!_allowedInstrumentEnablementsController.IsCompleted || !_orderPlacementEnablementsController.IsCompleted)
            {
                return;
            }

            // May run before market data and root settings are complete; the guard inside makes
            // later calls no-ops once the merged set has entries.
            mergeAllowedInstrumentAndOrderEnablements();

            if (!_allowedMarketDataEnablementsController.IsCompleted || !_contractRootSettingsEnablementsController.IsCompleted)
            {
                return;
            }

            // Every controller is complete, so the pending timeout is cancelled before the
            // warnings and callbacks.
            PendingCalls.Remove(_enablementsCallbackGuid);
            if (_allowedMarketDataEnablementsController.Status == EnablementsManagerStatus.Generated)
            {
                _logger.Warn("Market Data Enablements cache was empty. Temporarily allow all markets for realtime.");
            }
            if (_orderPlacementEnablementsController.GeneratedFcms.Count > 0)
            {
                string fcmsForLogger = _orderPlacementEnablementsController.GeneratedFcms.JoinStrings(", ");
                _logger.Warn("Order Placement Enablements cache was incomplete or empty. Temporarily allow all order types for fcm: " + fcmsForLogger);
            }
            if (_allowedInstrumentEnablementsController.GeneratedAccounts.Count > 0)
            {
                string accountsForLogger = _allowedInstrumentEnablementsController.GeneratedAccounts.JoinStrings(", ");
                _logger.Warn("Allowed Instrument Enablements cache was incomplete or empty. Temporarily allow all symbols for trading for accounts: " + accountsForLogger);
            }
            if (_contractRootSettingsEnablementsController.Status == EnablementsManagerStatus.Generated)
            {
                _logger.Warn("Contract Root Settings cache was incomplete or empty. Temporarily decide that all symbols have default settings.");
            }
            // The initial callback fires before DataCompleteChanged subscribers are notified.
            _initialEnablementsReadyCallback();
            var onDataCompleteChanged = DataCompleteChanged;
            if (onDataCompleteChanged != null)
            {
                onDataCompleteChanged();
            }
        }

        private void mergeAllowedInstrumentAndOrderEnablements()
        {
            // Merges only into an empty set, so repeated completion events do not redo or
            // duplicate the merge.
            if (_mergedEnablementsByAccount.IsNotEmpty)
            {
                return;
            }

            // Maps each known account to its FCM, so its order enablements can be found.
            Dictionary<int, int> accountIdToFcmIdMap = ComponentHome<IAccountManager>.GetComponent().GetAccountList()
                .ToDictionary(a => a.AccountId, a => a.FcmId);

            foreach (InstrumentEnablement instrumentEnablement in _allowedInstrumentEnablementsController.Enablements.Values)
            {
                // Instrument enablements for accounts not in the account list are not merged.
                if (!accountIdToFcmIdMap.ContainsKey(instrumentEnablement.AccountId))
                {
                    continue;
                }

                int fcmId = accountIdToFcmIdMap[instrumentEnablement.AccountId];
                // Same per-symbol merge rule as in completeProcessingAccount.
                if (_orderPlacementEnablementsController.GeneratedFcms.Contains(fcmId))
                {
                    instrumentEnablement.SetAllOrdersEnabled();
                }
                else
                {
                    InstrumentEnablement orderEnablement;
                    if (_orderPlacementEnablementsController.Enablements.TryGetValue(fcmId, instrumentEnablement.Symbol, out orderEnablement))
                    {
                        instrumentEnablement.CopyEnabledOrdersFrom(orderEnablement);
                    }
                }
                _mergedEnablementsByAccount.AddOrUpdate(instrumentEnablement);
            }
            _noPriceScaleSymbolsCache.Clear();
        }

        #region Start/Stop

        public void Start()
        {
            // These subscriptions drive the whole initial flow; Start must run before
            // RequestInitialEnablements, or completions go unnoticed and only the timeout path
            // runs.
            _allowedMarketDataEnablementsController.EnablementsReceived += enablementsReceived;
            _orderPlacementEnablementsController.EnablementsReceived += enablementsReceived;
            _allowedInstrumentEnablementsController.EnablementsReceived += enablementsReceived;
            _contractRootSettingsEnablementsController.EnablementsReceived += enablementsReceived;

            _allowedMarketDataEnablementsController.EnablementsChunkReceived += enablementsChunkReceived;
            _orderPlacementEnablementsController.EnablementsChunkReceived += enablementsChunkReceived;
            _allowedInstrumentEnablementsController.EnablementsChunkReceived += enablementsChunkReceived;
            _contractRootSettingsEnablementsController.EnablementsChunkReceived += enablementsChunkReceived;

            // Resets all testing switches, so the delayed, ignored and broken response paths stay
            // inactive unless set afterwards.
            EnablementsRequestTestingParameters.TurnOff();
        }

        public void Stop()
        {
            // Cancels outstanding queries and timers before unsubscribing, so no timer fires into
            // a stopped provider.
            StopRequestsAndClearData();

            _allowedMarketDataEnablementsController.EnablementsReceived -= enablementsReceived;
            _orderPlacementEnablementsController.EnablementsReceived -= enablementsReceived;
            _allowedInstrumentEnablementsController.EnablementsReceived -= enablementsReceived;
            _contractRootSettingsEnablementsController.EnablementsReceived -= enablementsReceived;

            _allowedMarketDataEnablementsController.EnablementsChunkReceived -= enablementsChunkReceived;
            _orderPlacementEnablementsController.EnablementsChunkReceived -= enablementsChunkReceived;
            _allowedInstrumentEnablementsController.EnablementsChunkReceived -= enablementsChunkReceived;
            _contractRootSettingsEnablementsController.EnablementsChunkReceived -= enablementsChunkReceived;
        }

        #endregion
    }
}
