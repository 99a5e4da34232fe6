/*
 * Creates and caches one MarginInfoProxy per account id and fills it once the gateway's account
 * risk parameters response enables margins for that account. The request methods record accounts
 * and send the query. Its completion is posted onto the synchronization context captured at
 * construction, where a MarginInfo is built for each enabled, requested account and applied to its
 * proxy. All these instances share one MarginInfoQueue, which receives this provider as its
 * listener; ProcessMarginDataResponse routes per-account results to the proxies. Balance
 * environment changes go to the cached proxies of affected accounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.Currency;
using QUAREVIA.Trader.Domain.OrderRouting.EnvironmentChange;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;
using Unity;

namespace QUAREVIA.Trader.Domain.OrderRouting.Margins
{
    internal sealed class MarginProviderImpl : IMarginProviderInternal, IMarginProvider, IRunnableComponent, IEnvironmentChangeProcessor, IMarginDataListener
    {
        private readonly ILogger _logger;
        private readonly IGatewaySession _gatewaySession;
        /// <summary>
        /// Captured at construction; gateway query results are posted onto it before the caches are
        /// touched.
        /// </summary>
        private readonly SynchronizationContext _syncronizationContext;
        /// <summary>
        /// Set by RequestMarginInfo and passed to every MarginInfo built afterwards.
        /// </summary>
        private ICurrencyRates _currencyRates;
        private readonly IOrderManager _orderManager;
        private readonly IOrderRoutingSettings _orderRoutingSettings;
        private readonly MarginInfoQueue _marginInfoQueue;
        /// <summary>
        /// One proxy per account id, created on first lookup and kept until RemoveMarginInfo or
        /// Stop, so a handed-out proxy is the one later filled by Apply.
        /// </summary>
        private readonly Dictionary<int, MarginInfoProxy> _marginInfoCache = new Dictionary<int, MarginInfoProxy>();
        /// <summary>
        /// Response rows are acted on only for account ids recorded here.
        /// </summary>
        private readonly Dictionary<int, IAccount> _requestedAccounts = new Dictionary<int, IAccount>();
        private const string ACCOUNT_RISK_MESSAGE =
            @"Unable to process account risk parameters response.
                                                      All accounts will be marked as disabled for margins.
                                                      See details in GW message: ";

        [InjectionConstructor]
        public MarginProviderImpl([Dependency("Logger")] ILogger logger,
            [Dependency("GatewaySession")] IGatewaySession gatewaySession,
            [Dependency("OrderManager")] IOrderManager orderManager,
            [Dependency("OrderRoutingSettings")] IOrderRoutingSettings orderRoutingSettings)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");
            QUAREVIAUtils.VerifyArgumentNotNull(gatewaySession, "gatewaySession");
            QUAREVIAUtils.VerifyArgumentNotNull(orderManager, "orderManager");
            QUAREVIAUtils.VerifyArgumentNotNull(orderRoutingSettings, "orderRoutingSettings");
            
            _logger = logger;
            _gatewaySession = gatewaySession;
            _orderManager = orderManager;
            _orderRoutingSettings = orderRoutingSettings;
            _syncronizationContext = Synchronizer.Context;
            _marginInfoQueue = new MarginInfoQueue(_gatewaySession, _logger, this);
        }

        public IMarginInfo GetMarginInfoByAccountId(int accountId)
        {
            return getMarginInfoProxyByAccountId(accountId);
        }

        public void RequestMarginInfo(IEnumerable<IAccount> accounts, ICurrencyRates currencyRates)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(accounts, "accounts");
            QUAREVIAUtils.VerifyArgumentNotNull(currencyRates, "currencyRates");
            _currencyRates = currencyRates;
            // A later account with the same id replaces the earlier entry; one query then covers
            // all accounts.
            foreach (IAccount account in accounts)
            {
                _requestedAccounts[account.AccountId] = account;
            }

            _gatewaySession.ExecuteCommand(AccountRiskParametersQuery.CreateQueryForAllAccounts(processAccountRisksParameterQueryCompleted,
                processErrorOccurredAccountRiskParameter));
        }

        public void RemoveMarginInfo(IAccount account)
        {
            MarginInfoProxy toCleanup;
            // Cleaned before removal so its MarginInfo drops handlers and stops queue updates for
            // the account.
            if (_marginInfoCache.TryGetValue(account.AccountId, out toCleanup))
            {
                toCleanup.Clean();
            }

            _marginInfoCache.Remove(account.AccountId);
            _requestedAccounts.Remove(account.AccountId);
        }

        public void RequestMarginInfoForAccount(IAccount account)
        {
            _requestedAccounts[account.AccountId] = account;
            _gatewaySession.ExecuteCommand(AccountRiskParametersQuery.CreateQueryForOneAccount(account.AccountId, processAccountRisksParameterQueryCompleted,
                processErrorOccurredAccountRiskParameter));
            // The proxy is created and NewMarginInfoCreated is raised before the query answers, so
            // listeners get an empty proxy that Apply fills later.
            getMarginInfoProxyByAccountId(account.AccountId);
            onNewMarginInfoCreated(account.AccountId);
        }

        public void ProcessMarginDataResponse(int accountId, decimal? totalMargin, decimal? purchasingPower, decimal? profitLoss, string currency)
        {
            // The second value is applied as collateral balance. An account without a cached proxy
            // gets a new empty one, which ignores the response.
            MarginInfoProxy marginInfo = getMarginInfoProxyByAccountId(accountId);
            marginInfo.ApplyCollateralResponse(totalMargin, purchasingPower, profitLoss, currency);
        }

        public IEnumerable<IMarginInfo> GetMarginInfoCollection()
        {
            return _marginInfoCache.Values.Cast<IMarginInfo>();
        }

        public event Action<int> NewMarginInfoCreated;

        #region IRunnableComponent implementation

        /// <summary>
        /// Implements IRunnableComponent.Start member.
        /// </summary>
        public void Start()
        {
        }

        /// <summary>
        /// Implements IRunnableComponent.Stop member.
        /// </summary>
        public void Stop()
        {
            // Each proxy is stopped before the cache is emptied, so later lookups create new
            // proxies.
            foreach (MarginInfoProxy marginInfo in _marginInfoCache.Values)
            {
                marginInfo.Stop();
            }

            _marginInfoCache.Clear();
        }

        #endregion

        private void processAccountRisksParameterQueryCompleted(IEnumerable<DataAccess.Gateway.Protocol.GatewayAccountRiskParameters.ResponseRow> responseRows)
        {
            // Rows are handled on the captured synchronization context rather than the calling
            // thread.
            _syncronizationContext.Post(args => syncronizedAccountRisksParameterQueryCompleted(responseRows), null);
        }

        private void syncronizedAccountRisksParameterQueryCompleted(IEnumerable<DataAccess.Gateway.Protocol.GatewayAccountRiskParameters.ResponseRow> responseRows)
        {
            foreach (DataAccess.Gateway.Protocol.GatewayAccountRiskParameters.ResponseRow row in responseRows)
            {
                // Each row's best bid/ask flags become calculation types, and the application's
                // routing settings are passed alongside.
                var settings = new OrderRoutingSettingsMarginImpl(
                    row.MarginSubsystemEnabledForAccount,
                    getCalculationType(row.CalculateMvoUsingBestBidAsk),
                    row.MvoInPurchasingPower,
                    getCalculationType(row.CalculateOteUsingBestBidAsk),
                    row.OteInPurchasingPower,
                    _orderRoutingSettings);

                IAccount account;
                if (!_requestedAccounts.TryGetValue(row.AccountId, out account))
                {
                    processErrorOccurred("Response received for account that was not requested. AccountId=" + row.AccountId);
                    continue;
                }
                // Every requested account in the response gets a proxy; with margins disabled it
                // is never applied and keeps reporting null figures.
                MarginInfoProxy marginInfoProxy = getMarginInfoProxyByAccountId(row.AccountId);
                if (settings.MarginEnabled)
                {
                    // Orders are filtered by current-day gateway state NotFinal, by this account's
                    // id and by OrderLegsFilter.
                    var orderCollection = _orderManager.GetOrderBizCollection(
                        new GatewayCurrentDayOrderStateFilter(GatewayOrderState.NotFinal)
                        & new AccountIdOrderFilter(account.AccountId)
                        & new OrderLegsFilter());

                    // this instance will be cached and if user will not request the data (Start...), it will stay in this state forever
                    var marginInfo = new MarginInfo(account, settings, orderCollection, _currencyRates, _marginInfoQueue);
                    marginInfoProxy.Apply(marginInfo);
                }
            }
        }

        private static CalculationType getCalculationType(bool isBbaUsed)
        {
            return isBbaUsed ? CalculationType.BestBidAsk : CalculationType.LastTrade;
        }

        private void processErrorOccurredAccountRiskParameter(string errorMessage)
        {
            // The gateway message is appended to the fixed text and logged; no proxy is applied
            // for a failed query.
            processErrorOccurred(ACCOUNT_RISK_MESSAGE + string.Empty + errorMessage);
        }

        private void processErrorOccurred(string errorMessage)
        {
            // Null or empty messages are not logged.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                _logger.Info(errorMessage);
            }
        }

        private MarginInfoProxy getMarginInfoProxyByAccountId(int accountId)
        {
            MarginInfoProxy marginInfoProxy;
            // Any lookup, including one made for a gateway response, adds a proxy if none is
            // cached.
            if (!_marginInfoCache.TryGetValue(accountId, out marginInfoProxy))
            {
                marginInfoProxy = new MarginInfoProxy();
                _marginInfoCache.Add(accountId, marginInfoProxy);
            }

            return marginInfoProxy;
        }

        private void onNewMarginInfoCreated(int accountId)
        {
            Action<int> handler = NewMarginInfoCreated;
            if (handler != null)
            {
                handler(accountId);
            }
        }

        public void ProcessAggregatedEnvironmentChangeEvent(EnvironmentChangeMask environmentChangeMask, List<int> accountIdentifiersList)
        {
            // Only the Balance bit counts. A cached proxy with automatic updates running gets a
            // new request; one without a MarginInfo yet records a pending manual request.
            if ((environmentChangeMask & EnvironmentChangeMask.Balance) == EnvironmentChangeMask.Balance)
            {
                foreach (int accountId in _marginInfoCache.Keys.Intersect(accountIdentifiersList))
                {
                    _marginInfoCache[accountId].ProcessEnvironmentChangeEvent();
                }
            }
        }

        /// <summary>
        /// Statement, currency and authorization events are accepted and ignored.
        /// </summary>
        public void ProcessStatementEvent(StatementExData data, System.Collections.Generic.HashSet<string> orders)
        {
        }

        public void ProcessCurrentDayCurrencyEvent(int fcm)
        {
        }

        public void ProcessAccountAuthorization(AccountAuthorizationData accountAuthData)
        {
        }
    }
}
