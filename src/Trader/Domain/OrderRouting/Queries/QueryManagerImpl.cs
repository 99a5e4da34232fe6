/*
 * Issues current-day order queries to the gateway and reuses earlier requests per account.
 * IssueOrderQuery passes each new query to checkCachedQuery, which picks the Final or NotFinal
 * account cache. From there it returns a cached query, sends a single-account query, sends an
 * all-accounts query, or builds a composite query for the not-yet-requested accounts that links
 * the still-incomplete earlier ones. sendQuery records each sent query in _collection by guid and
 * registers processQueryResponseEvent, which matches the response by MessageId, applies it and
 * drops a failed query from both account caches. ClearCache and Stop empty all three maps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using GatewayOrderState = QUAREVIA.Trader.DataAccess.Gateway.GatewayOrderState;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using Unity;

namespace QUAREVIA.Trader.Domain.OrderRouting.Queries
{
    internal sealed class QueryManagerImpl : IQueryManager, IRunnableComponent
    {
        private readonly ILogger _logger;
        private readonly IGatewaySession _gatewaySession;
        /// <summary>
        /// Number of not-yet-requested accounts at or above which an all-accounts query is sent
        /// instead of a composite query listing those accounts.
        /// </summary>
        private const int ACCOUNT_NUMBER_LIMIT = 400;

        /// <summary>
        /// _collection key: query guid
        /// </summary>
        private readonly IDictionary<Guid, CurrentDayOrderQuery> _collection = new Dictionary<Guid, CurrentDayOrderQuery>();
        /// <summary>
        /// Maps an account id to the query that covers that account's non-final orders; many
        /// accounts can map to the same query instance.
        /// </summary>
        private readonly Dictionary<int, CurrentDayOrderQuery> _notFinalRequestedQueries = new Dictionary<int, CurrentDayOrderQuery>();
        /// <summary>
        /// Same mapping as the non-final cache, but for requests filtered to final orders.
        /// </summary>
        private readonly Dictionary<int, CurrentDayOrderQuery> _finalRequestedQueries = new Dictionary<int, CurrentDayOrderQuery>();

        [InjectionConstructor]
        public QueryManagerImpl(
            [Dependency("Logger")]ILogger logger,
            [Dependency("GatewaySession")]IGatewaySession gatewaySession)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");
            QUAREVIAUtils.VerifyArgumentNotNull(gatewaySession, "gatewaySession");
            _logger = logger;
            _gatewaySession = gatewaySession;
            _logger.Debug("QueryManager instance created.");
        }

        /// <summary>
        /// Raised with the order status list of every gateway response, before the response is
        /// matched to a query in _collection.
        /// </summary>
        public event Action<GatewayOrderStatus[]> OrderQueryResponseArrived;

        /// <summary>
        /// The returned query may differ from the one built from filters: it can be a cached query,
        /// a widened all-accounts query, a composite query or an empty query for an unauthorized
        /// account.
        /// </summary>
        public CurrentDayOrderQuery IssueOrderQuery(IFilter<IOrder> filters)
        {
            var request = new CurrentDayOrderQuery(filters);
            var result = checkCachedQuery(request);

            if(_logger.IsDebugEnabled)
            {
                _logger.Debug(string.Format("OrderBook:   returning query: {0}{1}", result.QueryGuid,
                    result.DataComplete ? ", DataComplete." : "."));
            }
            return result;
        }

        public void ClearCache()
        {
            _logger.Debug("OrderBook: Clear all cache.");
            _collection.Clear();
            _notFinalRequestedQueries.Clear();
            _finalRequestedQueries.Clear();
        }

        /// <summary>
        /// Only the account maps lose the entry, while the sent query stays in _collection, so the
        /// next request for this account sends a fresh query.
        /// </summary>
        public void ClearCacheForAccount(int accountId)
        {
            _logger.Debug("OrderBook: Clear cache for account " + accountId);
            _notFinalRequestedQueries.Remove(accountId);
            _finalRequestedQueries.Remove(accountId);
        }

        public void Start()
        {
        }

        public void Stop()
        {
            ClearCache();
        }

        private void onOrderQueryResponseArrived(S2CQueryResponse queryResponseMessage)
        {
            var handler = OrderQueryResponseArrived;
            if(handler != null)
            {
                handler(queryResponseMessage.OSList);
            }
        }
        /// <summary>
        /// A response whose MessageId matches nothing in _collection, for example after ClearCache,
        /// still reaches subscribers but changes no cached state.
        /// </summary>
        private void processQueryResponseEvent(S2CQueryResponse queryResponseMessage)
        {
            if(queryResponseMessage == null)
            {
                throw new ArgumentNullException("queryResponseMessage");
            }
            onOrderQueryResponseArrived(queryResponseMessage);
            CurrentDayOrderQuery query;
            if(_collection.TryGetValue(queryResponseMessage.MessageId, out query))
            {
                query.ApplyQueryResponse(queryResponseMessage);
                if(!query.ResponseSuccessful)
                {
                    // a failed query leaves the cache, so that the next request for its accounts is sent again
                    removeFromCache(query, _notFinalRequestedQueries);
                    removeFromCache(query, _finalRequestedQueries);
                }
            }
        }

        /// <summary>
        /// The matching keys are copied with ToList before removal, because a Dictionary cannot be
        /// modified while it is being enumerated.
        /// </summary>
        private static void removeFromCache(CurrentDayOrderQuery query, Dictionary<int, CurrentDayOrderQuery> cache)
        {
            foreach(var accountId in cache.Where(pair => pair.Value == query).Select(pair => pair.Key).ToList())
            {
                cache.Remove(accountId);
            }
        }

        private CurrentDayOrderQuery checkCachedQuery(CurrentDayOrderQuery query)
        {
            // Only the first listed account id is used, so a request naming several specific
            // accounts is treated as a request for its first one.
            int? requestedAccountId = !query.QueryMessage.IsAllAccountsRequested ? query.QueryMessage.AccountIds[0] : (int?)null;
            GatewayOrderStatusSimpleFilter simpleFilter = query.QueryMessage.State;

            if(_logger.IsDebugEnabled)
            {
                _logger.Debug(string.Format("OrderBook: Request for orders: {0}, account {1}", simpleFilter, requestedAccountId.HasValue ? requestedAccountId.ToString() : "- All"));
            }

            // For all-accounts requests this looks up account 0, but the result is only checked
            // when a specific account was requested.
            var account = ComponentHome<IAccountManager>.GetComponent().GetAccount(requestedAccountId ?? 0);
            if(requestedAccountId != null && account != null && !account.IsAuthorized)
            {
                _logger.Warn(string.Format("OrderBook: Request for orders: account {0} - is not authorized.", requestedAccountId.Value));
                // The replacement query has no accounts and no linked queries, and it is neither
                // sent nor cached.
                return new CurrentDayOrderQuery(null, GatewayOrderStatusSimpleFilter.NotFinal, null);
            }

            // The first non-final request, even for one account, is widened to all accounts, so
            // later single-account NotFinal requests hit the cache.
            if((_notFinalRequestedQueries.Count == 0) && (simpleFilter == GatewayOrderStatusSimpleFilter.NotFinal))
            {
                // make first query for non-final orders to be full query
                _logger.Debug("OrderBook:   first query for NotFinal orders converted to all accounts query.");
                requestedAccountId = null;
                query = new CurrentDayOrderQuery(new OrdersForAllAccountsFilter() & new GatewayCurrentDayOrderStateFilter(GatewayOrderState.NotFinal));
            }

            if(requestedAccountId.HasValue)
            {
                // Any filter value other than Final goes to the NotFinal cache.
                return checkOneAccountQueryInCache(requestedAccountId.Value, query, (simpleFilter == GatewayOrderStatusSimpleFilter.Final) ? _finalRequestedQueries : _notFinalRequestedQueries);
            }
            return checkAllAccountsQueryInCache(query, (simpleFilter == GatewayOrderStatusSimpleFilter.Final) ? _finalRequestedQueries : _notFinalRequestedQueries);
        }

        /// <summary>
        /// A cache hit is returned even while that query's data is still incomplete. On a miss the
        /// account is mapped to the new query before it is sent.
        /// </summary>
        private CurrentDayOrderQuery checkOneAccountQueryInCache(int accountId, CurrentDayOrderQuery query, Dictionary<int, CurrentDayOrderQuery> cache)
        {
            CurrentDayOrderQuery cachedQuery;
            if(cache.TryGetValue(accountId, out cachedQuery))
            {
                if(_logger.IsDebugEnabled)
                {
                    _logger.Debug(string.Format("OrderBook:   found query from cache: {0}.", cachedQuery.QueryGuid));
                }
                return cachedQuery; // return cached
            }
            // send new
            cache[accountId] = query;
            sendQuery(query);
            return query;
        }

        private CurrentDayOrderQuery checkAllAccountsQueryInCache(CurrentDayOrderQuery query, Dictionary<int, CurrentDayOrderQuery> cache)
        {
            var accounts = ComponentHome<IAccountManager>.GetComponent().GetAuthorizedAccounts().ToList();
            var notRequestedAccounts = accounts.Except(cache.Keys).ToList();
            // The counts are also equal when there are no authorized accounts (0 == 0), so an
            // all-accounts query is then sent.
            bool needAllAccountsQuery = (notRequestedAccounts.Count == accounts.Count);
            // Example: with 1000 authorized accounts and 500 already cached, 500 >= 400, so a full
            // query is sent, and the 500 cached accounts keep their older entries.
            if(!needAllAccountsQuery && notRequestedAccounts.Count >= ACCOUNT_NUMBER_LIMIT)
            {
                needAllAccountsQuery = true;
                _logger.Info(string.Format("Number of accounts in query exceeds Gateway limit of {0}. Request for all accounts will be sent", ACCOUNT_NUMBER_LIMIT));
            }
            if(needAllAccountsQuery)
            {
                // new composite query - all accounts are due
                sendQuery(query);
                // Only the previously unrequested accounts are pointed at the new query.
                foreach(var accountId in notRequestedAccounts)
                {
                    cache[accountId] = query;
                }
                return query;
            }
            // create composite query wit prev queries
            var linkedQueries = accounts
                .Where(accountId => cache.ContainsKey(accountId) && !cache[accountId].DataComplete)
                .Select(accountId => cache[accountId].QueryGuid)
                .Distinct()
                .ToList()
                .Select(messageId => _collection[messageId])
                .Cast<QueryBase<IOrder>>()
                .ToList();
            // Example: with 10 accounts, 3 mapped to incomplete query A and 2 to complete query B,
            // the composite requests the 5 new accounts and links only A. The _collection lookup
            // relies on every cached query having been sent.
            var compositeQuery = new CurrentDayOrderQuery(notRequestedAccounts, query.QueryMessage.State, linkedQueries);
            if(_logger.IsDebugEnabled)
            {
                _logger.Debug(string.Format("OrderBook:   request replaced with composite query: {0} new accounts, {1} linked queries.", notRequestedAccounts.Count, linkedQueries.Count));
            }
            // When every account was already requested, the composite only links earlier queries
            // and is returned without being sent, cached or added to _collection.
            if(notRequestedAccounts.Count > 0)
            {
                sendQuery(compositeQuery);
                foreach(var accountId in notRequestedAccounts)
                {
                    cache[accountId] = compositeQuery;
                }
            }
            return compositeQuery;
        }

        private void sendQuery(CurrentDayOrderQuery query)
        {
            if(_logger.IsDebugEnabled)
            {
                _logger.Debug(string.Format("OrderBook:   sending query: {0}, {1} account(s), {2}", query.QueryMessage.State, query.QueryMessage.AccountIds.Count, query.QueryGuid));
            }
            // Dictionary.Add throws if this guid is already present.
            _collection.Add(query.QueryGuid, query);
            // The query is registered before sending so that processQueryResponseEvent can find it
            // by the response's MessageId.
            _gatewaySession.Query(query.QueryMessage, processQueryResponseEvent);
        }
    }
}
