/*
 * Loads account enablement data either from the gateway or from the local cache. The base class
 * sends one query through the gateway session and remembers its message id. It passes each
 * matching response chunk to the subclass, which fills its typed store and appends tabulated text
 * to DataForCache. After the last chunk the status becomes LoadedFromGateway and SaveCache
 * persists that text. A broken response, or an unavailable gateway path, falls back to
 * RestoreFromCache, which yields LoadedFromCache or Generated. The three sealed subclasses key
 * data by account id, by exchange and symbol entitlement, and by FCM id.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Configuration;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements.Responses;
using QUAREVIA.Trader.DataAccess.SessionManager;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement;
using Microsoft.Practices.ObjectBuilder2;

namespace QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement.EnablementController
{
    /// <summary>
    /// A class that is responsible for asynchronous requests of account enablement state from Gateway and actualization of account enablement state from async responses.
    /// </summary>
    internal abstract class EnablementsControllerBase
    {
        /// <summary>
        /// Raised when enablements are received.
        /// </summary>
        public event Action EnablementsReceived;

        /// <summary>
        /// Raised when a chunk of enablements is received.
        /// </summary>
        public event Action EnablementsChunkReceived;

        /// <summary>
        /// Gets a value indicating whether enablements are ready to use.
        /// </summary>
        public bool IsCompleted
        {
            // Generated counts as ready even though no real data was found, so callers treat
            // fallback state as usable.
            get { return _status == EnablementsManagerStatus.LoadedFromGateway || _status == EnablementsManagerStatus.LoadedFromCache || _status == EnablementsManagerStatus.Generated; }
        }

        private EnablementsManagerStatus _status;
        /// <summary>
        /// Gets enablement loading status.
        /// </summary>
        public EnablementsManagerStatus Status
        {
            get { return _status; }
            protected set
            {
                // The event fires only on a real transition into a completed state; for example
                // LoadedFromCache set again to LoadedFromCache raises nothing, and Loading never
                // raises.
                var statusChanged = _status != value;
                _status = value;
                if (statusChanged && IsCompleted && EnablementsReceived != null)
                {
                    EnablementsReceived();
                }
            }
        }

        /// <summary>
        /// Id of the outstanding query; responses with any other id are dropped, and resetting it
        /// to Guid.Empty makes late chunks of an earlier query fall through.
        /// </summary>
        private Guid _queryMessageId;
        /// <summary>
        /// Collects tabulated text across all chunks of one load; the instance is replaced after
        /// saving and on clear, so subclasses must read DataForCache each time instead of holding a
        /// reference.
        /// </summary>
        private ChunkedStringBuilder _dataForCache = new ChunkedStringBuilder();

        /// <summary>
        /// Clearing runs first, so subclass data is emptied before the new query id is stored and
        /// before subclasses add their expected keys after this returns.
        /// </summary>
        protected void RequestEnablementsBase()
        {
            clearData();
            var query = CreateQuery();
            _queryMessageId = query.MessageId;

            // Assigned before the query is sent, so that the first accepted chunk sees NotLoaded
            // and moves to Loading.
            _status = EnablementsManagerStatus.NotLoaded;
            ComponentHome<IGatewaySession>.GetComponent().Query(query, enablementsReceivedFromGateway);
        }

        /// <summary>
        /// Returns true when cached data was read; false makes RestoreFromCache fall back to
        /// Generated.
        /// </summary>
        protected abstract bool InitializeFromCache();

        protected abstract C2SQueryMessage CreateQuery();
        /// <summary>
        /// Returns true when the response is the last chunk, which triggers the status change and
        /// SaveCache.
        /// </summary>
        protected abstract bool ProcessEnablementsFromGateway(S2CQueryResponse queryResponseMessage);
        /// <summary>
        /// Called once per completed gateway load, while DataForCache still holds the text of every
        /// chunk.
        /// </summary>
        protected abstract void SaveCache();

        protected abstract void OnClearData();

        /// <summary>
        /// Resets state.
        /// </summary>
        public void Reset()
        {
            // Setting NotLoaded through the property raises no EnablementsReceived, because
            // NotLoaded is not a completed state.
            Status = EnablementsManagerStatus.NotLoaded;
            clearData();
        }

        /// <summary>
        /// Restores data from local configurator.
        /// </summary>
        public void RestoreFromCache()
        {
            ComponentHome<ILogger>.GetComponent().Warn(GetType().Name + ": Restoring data from cache.");
            // Clearing also resets the query id, so chunks still arriving for the earlier query
            // are ignored after the fallback.
            clearData();
            // Both outcomes are completed states, so EnablementsReceived fires whenever the
            // previous status differed.
            Status = InitializeFromCache() ? EnablementsManagerStatus.LoadedFromCache : EnablementsManagerStatus.Generated;
        }

        /// <summary>
        /// Shared text buffer that both gateway chunks and subclass cache code append to.
        /// </summary>
        protected ChunkedStringBuilder DataForCache
        {
            get { return _dataForCache; }
        }

        /// <summary>
        /// Gateway callback for every response chunk: it filters, falls back on errors, advances
        /// the status, and lets the subclass consume the chunk.
        /// </summary>
        private void enablementsReceivedFromGateway(S2CQueryResponse queryResponseMessage)
        {
            // Emulate NOT having data in the cache or missing data from server.
            if ((EnablementsRequestTestingParameters.IgnoreInitialAllowedInstrumentEnablements && GetType() == typeof(AllowedInstrumentEnablementsController)) ||
                (EnablementsRequestTestingParameters.IgnoreInitialOrderPlacementEnablements && GetType() == typeof(OrderPlacementEnablementsController)) ||
                (EnablementsRequestTestingParameters.IgnoreInitialMarketDataEnablements && GetType() == typeof(AllowedMarketDataEnablementsController)) ||
                (EnablementsRequestTestingParameters.IgnoreInitialContractRootSettings && GetType() == typeof(ContractRootSettingsEnablementsController)))
            {
                // Dropping the chunk silently leaves the status at NotLoaded, just as if the
                // server never answered.
                return;
            }
            // Responses for a query other than the current one are ignored, including any that
            // arrive after a reset or after completion.
            if (queryResponseMessage.MessageId != _queryMessageId)
                return;

            // Emulate return broken data from the server.
            if (queryResponseMessage.IsQueryManagerBroken ||
                EnablementsRequestTestingParameters.BrokenInitialAllowedInstrumentEnablements && GetType() == typeof(AllowedInstrumentEnablementsController) ||
                EnablementsRequestTestingParameters.BrokenInitialOrderPlacementEnablements && GetType() == typeof(OrderPlacementEnablementsController) ||
                EnablementsRequestTestingParameters.BrokenInitialMarketDataEnablements && GetType() == typeof(AllowedMarketDataEnablementsController) ||
                EnablementsRequestTestingParameters.BrokenInitialContractRootSettings && GetType() == typeof(ContractRootSettingsEnablementsController))
            {
                ComponentHome<ILogger>.GetComponent().Error(GetType().Name + ": Received data with error - QueryManagerBroken.");
                // Discards any chunks already processed and loads the cached copy instead.
                RestoreFromCache();
                return;
            }

            // Only the first accepted chunk moves NotLoaded to Loading; later chunks find Loading
            // and leave it as is.
            if (_status == EnablementsManagerStatus.NotLoaded)
            {
                Status = EnablementsManagerStatus.Loading;
            }

            if (EnablementsChunkReceived != null)
            {
                // Raised before the chunk is processed, so handlers see the data as it stood
                // before this chunk.
                EnablementsChunkReceived();
            }

            var isLastChunk = ProcessEnablementsFromGateway(queryResponseMessage);

            if (isLastChunk)
            {
                // The status is promoted, and the query id cleared, only while Loading is still
                // current.
                if (_status == EnablementsManagerStatus.Loading)
                {
                    Status = EnablementsManagerStatus.LoadedFromGateway;
                    _queryMessageId = Guid.Empty;
                }

                // SaveCache runs on every last chunk; a fresh buffer follows so that the next load
                // starts with empty text.
                SaveCache();
                _dataForCache = new ChunkedStringBuilder();
            }
        }

        private void clearData()
        {
            // Clearing the id stops any in-flight response from being accepted.
            _queryMessageId = Guid.Empty;
            _dataForCache = new ChunkedStringBuilder();

            // Subclasses drop their typed data here, so every path through clearData leaves both
            // the text and the typed store empty.
            OnClearData();
        }
    }

    /// <summary>
    /// Holds allowed instruments keyed by account id and persists them to the local configurator
    /// under the AllowedInstruments storage.
    /// </summary>
    internal sealed class AllowedInstrumentEnablementsController : EnablementsControllerBase
    {
        /// <summary>
        /// Keys are added after RequestEnablementsBase, because the base call clears the set; each
        /// expected account then exists as an empty node even if the gateway sends nothing for it.
        /// </summary>
        public void RequestEnablements(IEnumerable<int> authorizedAccounts)
        {
            _expectedAccounts = authorizedAccounts.ToList();

            RequestEnablementsBase();

            foreach (var accountId in _expectedAccounts)
            {
                _enablements.AddKey(accountId);
            }
        }

        public InstrumentEnablementsSet Enablements
        {
            get { return _enablements; }
        }

        /// <summary>
        /// Filled by InitializeFromCache with the expected accounts that the cache did not supply.
        /// </summary>
        public HashSet<int> GeneratedAccounts
        {
            get { return _generatedAccounts; }
        }

        protected override void OnClearData()
        {
            _enablements.Clear();
        }

        protected override C2SQueryMessage CreateQuery()
        {
            return new AccountInstrumentsQuery();
        }

        /// <summary>
        /// Parses the chunk's DList, appends its tabulated form for the cache, and upserts each
        /// enablement into the set.
        /// </summary>
        protected override bool ProcessEnablementsFromGateway(S2CQueryResponse queryResponseMessage)
        {
            var fromGatewayMessage = new AccountInstrumentsResponse(queryResponseMessage.DList);

            var enablements = fromGatewayMessage.GetData();

            fromGatewayMessage.ToTabulatedData(DataForCache);
            enablements.ForEach(e => _enablements.AddOrUpdate(e));

            return queryResponseMessage.IsLastChunk();
        }

        protected override bool InitializeFromCache()
        {
            // Runs after clearData, so the set holds only what the cache supplies before the
            // missing accounts are computed.
            var fromCache = readFromCache();

            // For example, with expected accounts {1,2,3} and a cache holding rows for 1 and a
            // stub for 3, only account 2 is recorded as generated.
            var generatedEnablements = from accountId in _expectedAccounts where !_enablements.Contains(accountId) select accountId;

            foreach (var entitlementEnablement in generatedEnablements)
            {
                _generatedAccounts.Add(entitlementEnablement);
            }

            return fromCache;
        }

        private bool readFromCache()
        {
            // Without a local configurator there is nothing to read, so the controller ends up in
            // Generated.
            if (!ComponentHome<ILocalConfigurator>.IsComponentConfigured())
            {
                return false;
            }

            // A missing entry, or a value that is not a string, yields null here.
            var instrumentEnablements = ComponentHome<ILocalConfigurator>.GetComponent().Load(StorageType.AllowedInstruments, ALLOWED_INSTRUMENTS_SECTION) as string;
            if (instrumentEnablements == null)
            {
                ComponentHome<ILogger>.GetComponent().Error("Cannot read allowed instruments from cache.");
                return false;
            }

            var enablements = AccountInstrumentsResponse.FromTabulatedData(instrumentEnablements).GetData();

            // Sorted so that BinarySearch works; for example, authorized [7,3] becomes [3,7], and
            // a cached row for account 5 gets a negative result and is skipped.
            var sortedAccountIdList = new List<int>(ComponentHome<IAccountManager>.GetComponent().GetAuthorizedAccounts());
            sortedAccountIdList.Sort();

            enablements
                .Where(e => sortedAccountIdList.BinarySearch(e.AccountId) >= 0)
                .ForEach(e =>
                {
                    // A stub row stands for an account with no enablements; AddKey rebuilds that
                    // empty node instead of adding a fake enablement.
                    if (e.IsStub)
                        _enablements.AddKey(e.AccountId);
                    else
                        _enablements.AddOrUpdate(e);
                });

            return true;
        }

        /// <summary>
        /// DataForCache already holds every gateway row at this point; only stub rows for empty
        /// nodes are appended before saving.
        /// </summary>
        protected override void SaveCache()
        {
            if (!ComponentHome<ILocalConfigurator>.IsComponentConfigured())
            {
                return;
            }

            // Save all stubs with empty nodes. Otherwise we lose all Enablements with empty nodes from the List.
            AccountInstrumentsResponse.ToTabulatedData(_enablements.EmptyNodes.Select(accountId => InstrumentEnablement.GetStubForAccount(accountId)), DataForCache);
            // After the save, ClearCachedData is called on the same storage type.
            ComponentHome<ILocalConfigurator>.GetComponent().Save(StorageType.AllowedInstruments, ALLOWED_INSTRUMENTS_SECTION, DataForCache.ToString());
            ComponentHome<ILocalConfigurator>.GetComponent().ClearCachedData(StorageType.AllowedInstruments);
        }

        /// <summary>
        /// Updates one account in memory, then rewrites the whole cache from the current set rather
        /// than from DataForCache, so earlier gateway text is not needed.
        /// </summary>
        public void AmendAndDumpToCache(int accountId, List<InstrumentEnablement> enablementsToAmend)
        {
            // AddKey first keeps the account as an empty node even when the amendment list is
            // empty.
            _enablements.AddKey(accountId);
            enablementsToAmend.ForEach(_enablements.AddOrUpdate);

            // The in-memory update always happens; only persistence depends on the configurator.
            if (!ComponentHome<ILocalConfigurator>.IsComponentConfigured())
            {
                return;
            }

            var fullData = new ChunkedStringBuilder();

            AccountInstrumentsResponse.ToTabulatedData(_enablements.Values, fullData);

            // Add stubs to keep information about empty nodes.
            AccountInstrumentsResponse.ToTabulatedData(_enablements.EmptyNodes.Select(id => InstrumentEnablement.GetStubForAccount(id)), fullData);

            var currentInstrumentEnablements = fullData.ToString();
            ComponentHome<ILocalConfigurator>.GetComponent().Save(StorageType.AllowedInstruments, ALLOWED_INSTRUMENTS_SECTION, currentInstrumentEnablements);
            ComponentHome<ILocalConfigurator>.GetComponent().ClearCachedData(StorageType.AllowedInstruments);
        }

        private const string ALLOWED_INSTRUMENTS_SECTION = "AllowedInstruments";
        private List<int> _expectedAccounts;
        private readonly InstrumentEnablementsSet _enablements = InstrumentEnablementsSet.CreateInstrumentEnablementsSetByAccountId();
        private readonly HashSet<int> _generatedAccounts = new HashSet<int>();
    }

    /// <summary>
    /// Tracks market data entitlement flags per exchange id and per symbol; the checks OR both
    /// sources for an instrument.
    /// </summary>
    internal sealed class AllowedMarketDataEnablementsController : EnablementsControllerBase
    {
        private const string ALLOWED_MARKET_DATA_ENABLEMENT_SECTION = "Allowed Market Data";
        private const string ALLOWED_MARKET_DEMO_SECTION = "Demo";
        private const string ALLOWED_MARKET_PRODUCTION_SECTION = "Production";

        public void RequestEnablements()
        {
            RequestEnablementsBase();
        }

        public bool IsInstrumentEnabledForRealtimeQuotes(Instruments.Data.Metadata.InstrumentMetadata metadata)
        {
            // With no entitlements at all, the answer is true only in the Generated fallback, and
            // false while loading or after an empty load.
            if (_exchangeEntitlementType.Count == 0 && _symbolEntitlementTypes.Count == 0)
                return Status == EnablementsManagerStatus.Generated;

            var unitedEntitlementType = getUnitedEntitlementType(metadata);
            // Realtime quotes are allowed by either the primary service flag or the DOM flag.
            return EntitlementTypeExt.HasFlag(unitedEntitlementType, EntitlementType.ExchangePrimaryService) || EntitlementTypeExt.HasFlag(unitedEntitlementType, EntitlementType.ExchangeDOMData);
        }

        public bool IsInstrumentEnabledForDom(Instruments.Data.Metadata.InstrumentMetadata metadata)
        {
            if (_exchangeEntitlementType.Count == 0 && _symbolEntitlementTypes.Count == 0)
                return Status == EnablementsManagerStatus.Generated;

            var unitedEntitlementType = getUnitedEntitlementType(metadata);
            return EntitlementTypeExt.HasFlag(unitedEntitlementType, EntitlementType.ExchangeDOMData);
        }

        public bool IsInstrumentEnabledForDelayedData(Instruments.Data.Metadata.InstrumentMetadata metadata)
        {
            if (_exchangeEntitlementType.Count == 0 && _symbolEntitlementTypes.Count == 0)
                return Status == EnablementsManagerStatus.Generated;

            var unitedEntitlementType = getUnitedEntitlementType(metadata);
            return EntitlementTypeExt.HasFlag(unitedEntitlementType, EntitlementType.ExchangeDelayedData);
        }

        /// <summary>
        /// Combines the flags of the instrument's symbol and of its exchange; for example, a symbol
        /// with ExchangeDelayedData on an exchange with ExchangeDOMData gives both flags, so the
        /// DOM and delayed checks both pass.
        /// </summary>
        private EntitlementType getUnitedEntitlementType(Instruments.Data.Metadata.InstrumentMetadata metadata)
        {
            var fullName = metadata.FullNameInGatewayFormat;
            var unitedEntitlementType = EntitlementType.None;

            EntitlementType symbolEntitlementType;
            // The base symbol is tried first; the alternative name is looked up only when the base
            // symbol has no entry.
            if(_symbolEntitlementTypes.TryGetValue(RequestedSymbolsCache.GetBaseSymbol(fullName), out symbolEntitlementType) ||
               _symbolEntitlementTypes.TryGetValue(RequestedSymbolsCache.GetAlternativeName(fullName), out symbolEntitlementType))
            {
                unitedEntitlementType |= symbolEntitlementType;
            }

            EntitlementType exchangeEntitlementType;
            if (_exchangeEntitlementType.TryGetValue(metadata.ExchangeId, out exchangeEntitlementType))
            {
                unitedEntitlementType |= exchangeEntitlementType;
            }

            return unitedEntitlementType;
        }

        public IEnumerable<string> SymbolEntitlements
        {
            get
            {
                // Exposes the live key collection, so it reflects later loads and clears.
                return _symbolEntitlementTypes.Keys;
            }
        }

        private readonly Dictionary<string, EntitlementType> _symbolEntitlementTypes = new Dictionary<string, EntitlementType>();
        private readonly Dictionary<int, EntitlementType> _exchangeEntitlementType = new Dictionary<int, EntitlementType>();

        protected override void OnClearData()
        {
            _exchangeEntitlementType.Clear();
            _symbolEntitlementTypes.Clear();
        }

        protected override C2SQueryMessage CreateQuery()
        {
            return new AllowedMarketDataQuery();
        }

        /// <summary>
        /// Gateway chunks and cache text share fillEntitlementAndDataForCache, so both sources fill
        /// the maps the same way.
        /// </summary>
        protected override bool ProcessEnablementsFromGateway(S2CQueryResponse queryResponseMessage)
        {
            fillEntitlementAndDataForCache(new AllowedMarketDataResponse(queryResponseMessage.DList));
            return queryResponseMessage.IsLastChunk();
        }

        protected override bool InitializeFromCache()
        {
            if (!ComponentHome<ILocalConfigurator>.IsComponentConfigured())
            {
                return false;
            }

            // The section name depends on the session's user and mode, so each user and each demo
            // or production mode keeps a separate cache.
            var enablements = ComponentHome<ILocalConfigurator>.GetComponent().Load(StorageType.CachedEnablements,  getCachedEnablementsSection()) as string;

            if (enablements != null)
            {
                // The cached text is also appended to DataForCache through the shared fill path.
                fillEntitlementAndDataForCache(new AllowedMarketDataResponse(enablements));
                return true;
            }

            return false;
        }

        protected override void SaveCache()
        {
            if (ComponentHome<ILocalConfigurator>.IsComponentConfigured())
            {
                ComponentHome<ILocalConfigurator>.GetComponent().Save(StorageType.CachedEnablements, getCachedEnablementsSection(), DataForCache.ToString());
                ComponentHome<ILocalConfigurator>.GetComponent().ClearCachedData(StorageType.CachedEnablements);
            }
        }

        /// <summary>
        /// Applies the parsed flags into both dictionaries and appends the response's tabulated
        /// form to the cache buffer.
        /// </summary>
        private void fillEntitlementAndDataForCache(AllowedMarketDataResponse allowedMarketDataResponse)
        {
            allowedMarketDataResponse.ApplyEntitlementTypes(_exchangeEntitlementType, _symbolEntitlementTypes);
            allowedMarketDataResponse.ToTabulatedData(DataForCache);
        }

        private string getCachedEnablementsSection()
        {
            var sm = ComponentHome<ISessionManager>.GetComponent();
            // Produces for example "Allowed Market Data" followed by the user name and then Demo
            // or Production, joined by single spaces.
            return string.Join(" ", new[] { ALLOWED_MARKET_DATA_ENABLEMENT_SECTION, sm.UserName, sm.DemoMode ? ALLOWED_MARKET_DEMO_SECTION : ALLOWED_MARKET_PRODUCTION_SECTION });
        }
    }

    /// <summary>
    /// Holds order placement enablements keyed by FCM id, persisted through
    /// OrderPlacementEnablementsCache.
    /// </summary>
    internal sealed class OrderPlacementEnablementsController : EnablementsControllerBase
    {
        /// <summary>
        /// As with accounts, FCM keys are added after the base request clears the set, so each
        /// expected FCM starts as an empty node.
        /// </summary>
        public void RequestEnablements(IEnumerable<int> fcms)
        {
            _expectedFcms = fcms.ToList();

            RequestEnablementsBase();

            foreach (var fcmId in _expectedFcms)
            {
                _enablements.AddKey(fcmId);
            }
        }

        public InstrumentEnablementsSet Enablements
        {
            get { return _enablements; }
        }

        public HashSet<int> GeneratedFcms
        {
            get { return _generatedFcms; }
        }

        protected override void OnClearData()
        {
            _enablements.Clear();
        }

        protected override C2SQueryMessage CreateQuery()
        {
            // The query is built from the FCM ids of all accounts known to the account manager, as
            // distinct invariant strings; for example, accounts on FCMs 4, 4 and 9 give ["4","9"].
            return new OrderEnablementsQuery(
                ComponentHome<IAccountManager>.GetComponent().GetAccountList()
                .Select(account => account.FcmId.ToString(CultureInfo.InvariantCulture)).Distinct().ToArray());
        }

        /// <summary>
        /// Parses the chunk, appends its text for the cache, and upserts the parsed enablements
        /// keyed by FCM.
        /// </summary>
        protected override bool ProcessEnablementsFromGateway(S2CQueryResponse queryResponseMessage)
        {
            var fromGatewayMessage = new OrderEnablementsResponse(queryResponseMessage.DList);

            var enablements = fromGatewayMessage.GetData();

            fromGatewayMessage.ToTabulatedData(DataForCache);
            enablements.ForEach(e => _enablements.AddOrUpdate(e));

            return queryResponseMessage.IsLastChunk();
        }

        protected override bool InitializeFromCache()
        {
            // The set is empty here, so expected FCMs absent from the cache become the generated
            // ones.
            var fromCache = readFromCache();

            var generatedEnablements = from fcmId in _expectedFcms where !_enablements.Contains(fcmId) select fcmId;

            foreach (var entitlementEnablement in generatedEnablements)
            {
                _generatedFcms.Add(entitlementEnablement);
            }

            return fromCache;
        }

        private bool readFromCache()
        {
            // A stored copy without a valid version is treated as absent, which leads to
            // Generated.
            if (!OrderPlacementEnablementsCache.IsStoredEnablementsHasValidVersion())
            {
                return false;
            }

            var orderEnablements = OrderPlacementEnablementsCache.ReadOrderEnablementsFromCache();
            // Both null and empty text count as a failed read.
            if (string.IsNullOrEmpty(orderEnablements))
            {
                ComponentHome<ILogger>.GetComponent().Error("Cannot read Order Enablements from cache.");
                return false;
            }

            var enablements = OrderEnablementsResponse.FromTabulatedData(orderEnablements).GetData();

            // Unlike the account variant, cached rows are not filtered against the current account
            // list.
            enablements.ForEach(e =>
            {
                if (e.IsStub)
                    _enablements.AddKey(e.FcmId);
                else
                    _enablements.AddOrUpdate(e);
            });

            return true;
        }

        protected override void SaveCache()
        {
            // Save all stubs with empty nodes. Otherwise we lose all Enablements with empty nodes from the List.
            OrderEnablementsResponse.ToTabulatedData(_enablements.EmptyNodes.Select(fcmId => InstrumentEnablement.GetStubForFcm(fcmId)), DataForCache);
            // Gateway rows plus stub rows for empty FCMs are saved as one text.
            OrderPlacementEnablementsCache.SaveOrderEnablementsIntoCache(DataForCache.ToString());
        }

        /// <summary>
        /// Updates one FCM in memory, then rebuilds the full cache text from the current set,
        /// including stubs for empty nodes.
        /// </summary>
        public void AmendAndDumpToCache(int fcmId, List<InstrumentEnablement> enablementsToAmend)
        {
            _enablements.AddKey(fcmId);
            enablementsToAmend.ForEach(_enablements.AddOrUpdate);

            // Persistence is skipped without a local configurator, although the write itself goes
            // through OrderPlacementEnablementsCache.
            if (!ComponentHome<ILocalConfigurator>.IsComponentConfigured())
            {
                return;
            }

            var fullData = new ChunkedStringBuilder();

            OrderEnablementsResponse.ToTabulatedData(_enablements.Values, fullData);

            // Add stubs to keep information about empty nodes.
            OrderEnablementsResponse.ToTabulatedData(_enablements.EmptyNodes.Select(id => InstrumentEnablement.GetStubForFcm(id)), fullData);

            OrderPlacementEnablementsCache.SaveOrderEnablementsIntoCache(fullData.ToString());
        }

        private List<int> _expectedFcms;
        private readonly InstrumentEnablementsSet _enablements = InstrumentEnablementsSet.CreateInstrumentEnablementsSetByFcmId();
        private readonly HashSet<int> _generatedFcms = new HashSet<int>();
    }
}
