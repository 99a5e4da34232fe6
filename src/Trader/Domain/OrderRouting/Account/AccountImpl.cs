/*
 * Represents one authorized account: its identity taken from AccountData, a view of its realtime
 * positions from the position manager, and one summary per currency. The positions become complete
 * once the last chunk of both historical positions and fills has arrived; manual fills are loaded
 * at that point. The summaries become complete when the last balance chunk arrives.
 * recalculateSummaries combines the stored balances with the positions grouped by currency, and
 * creates, updates or removes AccountSummaryImpl objects. It runs on position changes (batched
 * through Synchronizer.Context), on base currency changes, from ProcessCurrencyChanges and when
 * balances complete. IsInitialized turns true once positions and summaries are both complete, or
 * when authorization is revoked.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;
using QUAREVIA.Trader.Domain.OrderRouting.AccountSummary;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.InstrumentPosition;
using QUAREVIA.Trader.Domain.OrderRouting.Margins;
using QUAREVIA.Trader.Domain.OrderRouting.Position;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;
using PositionCollection = QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects.ActiveCollectionBase<QUAREVIA.Trader.Domain.OrderRouting.Position.IRealtimeInstrumentPosition, string>;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
    /// <summary>
    /// An account the trader is authorized for: its positions, loaded from the gateway's previous-close positions
    /// and current-day fills, and its summaries per currency, computed from the previous statement's balances and the positions.
    /// </summary>
    internal sealed class AccountImpl : IAccountInternal
    {
        private readonly IOrderRoutingSettings _orderRoutingSettings;
        private readonly IPositionManagerInternal _positionManager;
        private readonly PositionCollection _positions;
        private readonly AccountSummaryCollection _summaries;
        /// <summary>
        /// One summary per currency; its keys follow the currencies found by the last
        /// recalculation.
        /// </summary>
        private readonly Dictionary<string, AccountSummaryImpl> _summariesByCurrency = new Dictionary<string, AccountSummaryImpl>();
        /// <summary>
        /// Completed balances by currency; the whole map is replaced only by a last chunk or on
        /// revocation.
        /// </summary>
        private Dictionary<string, HistoricalBalanceResponse.ResponseRow> _balances = new Dictionary<string, HistoricalBalanceResponse.ResponseRow>();
        /// <summary>
        /// Balances gathered across chunks of a load in progress; null between loads.
        /// </summary>
        private Dictionary<string, HistoricalBalanceResponse.ResponseRow> _receivedBalances;
        /// <summary>
        /// Bit flags set through SetTradingInterfaceEnablements; they stay zero until then.
        /// </summary>
        private TradingInterfaceEnablements _tradingInterfaceEnablements;
        private bool _fillsLoaded;
        private bool _historicalPositionsLoaded;
        /// <summary>
        /// Keeps Initialize from subscribing twice when it runs again.
        /// </summary>
        private bool _attachedToEvents;

        public AccountImpl(AccountData accountData, IOrderRoutingSettings orderRoutingSettings, IPositionManagerInternal positionManager)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(accountData, "accountData");
            QUAREVIAUtils.VerifyArgumentNotNull(orderRoutingSettings, "orderRoutingSettings");
            QUAREVIAUtils.VerifyArgumentNotNull(positionManager, "positionManager");

            AccountId = accountData.AccountID;
            AccountName = accountData.AccountName;
            FcmAccountId = accountData.FCMAccountID;
            // int.Parse throws when FCMID is not an invariant integer, and the account is then not
            // created.
            FcmId = int.Parse(accountData.FCMID, CultureInfo.InvariantCulture);
            FcmName = accountData.FCM;
            FcmType = accountData.FCMType;
            FcmClass = accountData.FcmClass;
            LastStatementDate = accountData.PreviousCloseDate;
            UniqueIdentifier = AccountId.ToString(CultureInfo.InvariantCulture);
            // Starts true, so the first position change schedules a recalculation.
            IsInstrumentPositionChangedEventProcessed = true;

            _orderRoutingSettings = orderRoutingSettings;
            _positionManager = positionManager;
            // This account's positions sorted by account and full symbol. Its Changed event drives
            // summary recalculation, and its DataComplete flag marks the positions as loaded.
            _positions = (PositionCollection)_positionManager.GetRealtimeInstrumentPositions<IActiveCollection<IRealtimeInstrumentPosition>>(
                new InstrumentPositionByAccountIdFilter(AccountId), InstrumentPositionByAccountAndFullSymbolSort.Instance, PositionCollectionUpdateType.Any, null);
            // Summaries are selected by account id and sorted by currency; DataComplete on this
            // collection marks the summaries as complete.
            _summaries = new AccountSummaryCollection(new AccountSummaryByAccountIdFilter(AccountId), AccountSummaryByCurrencySymbolSort.Instance);
        }

        public event Action<IAccount> Changed;

        /// <summary>
        /// Raised when the summaries become complete or incomplete.
        /// </summary>
        public event Action AccountDataCompleteChanged;

        /// <summary>
        /// Raised when the positions have been loaded from the gateway.
        /// </summary>
        public event Action<IAccountInternal> PositionsDataCompleteChanged;

        #region IAccount

        public int AccountId { get; private set; }

        public string AccountName { get; private set; }

        public string AccountDisplayName
        {
            get { return AccountName; }
        }

        public string FcmAccountId { get; private set; }

        public int FcmId { get; private set; }

        public string FcmName { get; private set; }

        public GatewayFcmType FcmType { get; private set; }

        public GatewayFcmClass FcmClass { get; private set; }

        public string BaseCurrencySymbol
        {
            get { return _orderRoutingSettings.BaseCurrencySymbol; }
        }

        public DateTime LastStatementDate { get; private set; }

        public string UniqueIdentifier { get; private set; }

        public bool IsAuthorized { get; private set; }

        public bool IsInitialized { get; private set; }

        public bool IsAccountSummaryDataComplete
        {
            get { return _summaries.DataComplete; }
        }

        public IActiveCollection<IRealtimeInstrumentPosition> GetAllPositions(PositionCollectionUpdateType collectionUpdateType)
        {
            return getPositions(new InstrumentPositionByAccountIdFilter(AccountId), collectionUpdateType);
        }

        public IActiveCollection<IRealtimeInstrumentPosition> GetPositionsWithUnmatchedTrades(PositionCollectionUpdateType collectionUpdateType)
        {
            return getPositions(new InstrumentPositionByAccountIdFilter(AccountId) & InstrumentPositionByIsOpenPositionFilter.Instance, collectionUpdateType);
        }

        public IActiveCollection<IRealtimeInstrumentPosition> GetPositionsWithMatchedTrades(PositionCollectionUpdateType collectionUpdateType)
        {
            return getPositions(new InstrumentPositionByAccountIdFilter(AccountId) & InstrumentPositionByHasMatchedTradesFilter.Instance, collectionUpdateType);
        }

        public IActiveCollection<IAccountSummary> GetAccountSummaryBizCollection()
        {
            return _summaries;
        }

        public bool CheckEnabledForTradingInterface(TradingInterfaceEnablements enablements)
        {
            return CheckEnabledForTradingInterface(enablements, false);
        }

        public bool CheckEnabledForTradingInterface(TradingInterfaceEnablements enablements, bool allInterfaces)
        {
            // Example: the account has A|B and is asked about A|C, giving enabled = A; the
            // any-interface check returns true, while the all-interfaces check returns false
            // because A differs from A|C.
            var enabled = _tradingInterfaceEnablements & enablements;
            return allInterfaces ? enabled == enablements : enabled != 0;
        }

        public IRealtimeInstrumentPosition GetRealtimeInstrumentPosition(string fullNameInGatewayFormat)
        {
            return _positionManager.GetRealtimeInstrumentPosition(this, fullNameInGatewayFormat);
        }

        public int CompareTo(IAccount other)
        {
            // Any account sorts after null; otherwise order is by display name compared ordinally,
            // then by id for equal names.
            if (other == null)
            {
                return 1;
            }
            int result = string.CompareOrdinal(AccountDisplayName, other.AccountDisplayName);
            return result != 0 ? result : AccountId.CompareTo(other.AccountId);
        }

        #endregion

        #region IAccountInternal

        public bool IsInstrumentPositionChangedEventProcessed { get; private set; }

        public decimal? OteUplForSort { get; private set; }

        public decimal? UplForSort { get; private set; }

        public decimal? MvoForSort { get; private set; }

        public decimal? BalanceForSort { get; private set; }

        public decimal? PurchasingPowerForSort { get; private set; }

        public decimal? MarginExcessForSort { get; private set; }

        /// <summary>
        /// Makes the account usable once its enablements are known: it follows its positions and the settings from now on.
        /// </summary>
        public void Initialize()
        {
            IsAuthorized = true;
            // Initialize may run more than once, but subscribes only once. It does not recalculate
            // summaries itself.
            if (!_attachedToEvents)
            {
                _positions.Changed += processPositionsChanged;
                _orderRoutingSettings.BaseCurrencySymbolChanged += recalculateSummaries;
                _attachedToEvents = true;
            }
            onChanged();
        }

        public void RevokeAuthorization()
        {
            IsAuthorized = false;
            // Revocation counts as initialized, so the account is no longer waited on. It stays
            // subscribed until DetachFromEvents, but recalculateSummaries does nothing while
            // IsAuthorized is false.
            IsInitialized = true;
            _balances = new Dictionary<string, HistoricalBalanceResponse.ResponseRow>();
            _receivedBalances = null;
            foreach (var summary in _summariesByCurrency.Values)
            {
                // Each summary is removed from every collection that holds it before the map is
                // cleared.
                BizCollectionBridge<IAccountSummary>.RemoveBizObjectFromAllCollections(summary);
            }
            _summariesByCurrency.Clear();
            _positions.DataComplete = false;
            // Raises Changed and AccountDataCompleteChanged only if the summaries were complete
            // before.
            setSummariesDataComplete(false);
        }

        public void DetachFromEvents()
        {
            if (_attachedToEvents)
            {
                _positions.Changed -= processPositionsChanged;
                _orderRoutingSettings.BaseCurrencySymbolChanged -= recalculateSummaries;
                _attachedToEvents = false;
            }
        }

        public void UpdateLastStatementDate(DateTime lastStatementDate)
        {
            // Unlike UpdateLastStatementDateAndNotify, this raises no Changed event.
            LastStatementDate = lastStatementDate;
        }

        public void UpdateLastStatementDateAndNotify(DateTime lastStatementDate)
        {
            if (LastStatementDate == lastStatementDate)
            {
                return;
            }
            LastStatementDate = lastStatementDate;
            onChanged();
        }

        /// <summary>
        /// Takes a chunk of the previous statement's balances; the last chunk replaces the balances and completes the summaries.
        /// </summary>
        public void UpdateHistoricalBalances(HistoricalBalanceResponse response, bool isFirstChunk, bool isLastChunk)
        {
            // Starting fresh on the first chunk drops any partial data from an interrupted load,
            // and the null check covers a later chunk arriving with no load in progress. A later
            // row for the same currency overwrites an earlier one.
            if (isFirstChunk || _receivedBalances == null)
            {
                _receivedBalances = new Dictionary<string, HistoricalBalanceResponse.ResponseRow>();
            }
            foreach (var balance in response.GetData())
            {
                _receivedBalances[balance.Currency] = balance;
            }
            if (!isLastChunk)
            {
                return;
            }
            // New balances become visible only here. Summaries are recalculated before
            // completeness is flagged, so AccountDataCompleteChanged listeners see the new
            // figures.
            _balances = _receivedBalances;
            _receivedBalances = null;
            recalculateSummaries();
            setSummariesDataComplete(true);
        }

        public void UpdateFillsSinceLastStatement(FillsSinceLastStatementResponse response, bool isLastChunk)
        {
            // The trades of each chunk are dispatched at once; only the last chunk counts toward
            // completeness.
            dispatchTrades(response.GetData());
            if (isLastChunk)
            {
                _fillsLoaded = true;
                checkPositionsLoaded();
            }
        }

        public void UpdateHistoricalPosition(HistoricalPositionsResponse response, bool isLastChunk)
        {
            dispatchTrades(response.GetData());
            if (isLastChunk)
            {
                _historicalPositionsLoaded = true;
                checkPositionsLoaded();
            }
        }

        public void ProcessCurrencyChanges()
        {
            recalculateSummaries();
        }

        public void SetTradingInterfaceEnablements(TradingInterfaceEnablements value)
        {
            _tradingInterfaceEnablements = value;
            onChanged();
        }

        public void RefreshFieldsForDelayedSorting()
        {
            // Uses the margin provider for the totals when one is configured, and copies the
            // results into the sort fields so sorting does not recompute them.
            var totals = ComponentHome<IMarginProvider>.IsComponentConfigured()
                ? _summaries.GetTotals(ComponentHome<IMarginProvider>.GetComponent())
                : _summaries.GetTotals();
            OteUplForSort = totals.OteUpl;
            UplForSort = totals.UPL;
            MvoForSort = totals.MVO;
            BalanceForSort = totals.Balance;
            PurchasingPowerForSort = totals.PurchasingPower;
            MarginExcessForSort = totals.CashExcess;
        }

        /// <summary>
        /// Marks the positions as being loaded again from the gateway.
        /// </summary>
        public void ResetPositionUpdateCompleteness()
        {
            // Both last chunks must arrive again before the positions count as complete.
            _fillsLoaded = false;
            _historicalPositionsLoaded = false;
            _positions.DataComplete = false;
        }

        #endregion

        private IActiveCollection<IRealtimeInstrumentPosition> getPositions(IFilter<IRealtimeInstrumentPosition> filter, PositionCollectionUpdateType collectionUpdateType)
        {
            // Every filter passed here includes the account id, and the account's own collection
            // goes in the last argument, the one the constructor left null.
            return _positionManager.GetRealtimeInstrumentPositions(filter, InstrumentPositionByAccountAndFullSymbolSort.Instance, collectionUpdateType,
                (IActiveCollection<IRealtimeInstrumentPosition>)_positions);
        }

        private void dispatchTrades(IEnumerable<TradeData> trades)
        {
            // Wraps each raw trade in a TradeImpl built with the settings, and hands the whole
            // list to the manager in one call tagged with this account's id.
            _positionManager.DispatchTrades(trades.Select(trade => (ITrade)new TradeImpl(trade, _orderRoutingSettings)).ToList(), AccountId);
        }

        private void checkPositionsLoaded()
        {
            // Whichever of the two kinds of last chunk arrives second triggers the rest. Manual
            // fills are loaded before DataComplete is set, so the complete positions include them.
            if (!_fillsLoaded || !_historicalPositionsLoaded)
            {
                return;
            }
            _positionManager.LoadManualFillsForAccount(this);
            _positions.DataComplete = true;
            // The |= never turns IsInitialized back to false; it becomes true here only if the
            // summaries are already complete.
            IsInitialized |= _summaries.DataComplete;
            var handler = PositionsDataCompleteChanged;
            if (handler != null)
            {
                handler(this);
            }
        }

        private void processPositionsChanged(CollectionChangedEventArgs<IRealtimeInstrumentPosition> args)
        {
            // Batches a burst of changes: the first change posts one recalculation and later ones
            // are ignored until it runs. The flag is reset before recalculating, so a change
            // during the recalculation schedules another.
            if (!IsInstrumentPositionChangedEventProcessed)
            {
                return;
            }
            IsInstrumentPositionChangedEventProcessed = false;
            Synchronizer.Context.Post(state =>
            {
                IsInstrumentPositionChangedEventProcessed = true;
                recalculateSummaries();
            }, null);
        }

        /// <summary>
        /// Computes the summary of every currency of the balances and of the positions.
        /// </summary>
        private void recalculateSummaries()
        {
            // An unauthorized account keeps no summaries, so revocation is not undone by a late
            // event.
            if (!IsAuthorized)
            {
                return;
            }
            // Groups positions by the currency of their position; the lookup yields an empty
            // sequence for a currency that has only a balance.
            var positionsByCurrency = _positions.ToLookup(position => position.Position.Currency);
            // A currency gets a summary when it has a balance row, a position, or both. Example:
            // balances in USD and EUR with positions in USD and JPY give summaries for USD, EUR
            // and JPY.
            var currencies = new HashSet<string>(_balances.Keys.Concat(positionsByCurrency.Select(group => group.Key)));
            bool changed = false;
            // ToList copies the stale keys first, so removing them does not disturb the
            // enumeration.
            foreach (var staleCurrency in _summariesByCurrency.Keys.Where(currency => !currencies.Contains(currency)).ToList())
            {
                BizCollectionBridge<IAccountSummary>.RemoveBizObjectFromAllCollections(_summariesByCurrency[staleCurrency]);
                _summariesByCurrency.Remove(staleCurrency);
                changed = true;
            }
            foreach (var currency in currencies)
            {
                AccountSummaryImpl summary;
                if (!_summariesByCurrency.TryGetValue(currency, out summary))
                {
                    summary = new AccountSummaryImpl(this, currency);
                    // Routes each change of the summary to all collections that hold it.
                    summary.Changed += BizCollectionBridge<IAccountSummary>.ProcessAllBaseCollectionChanged;
                    _summariesByCurrency.Add(currency, summary);
                }
                HistoricalBalanceResponse.ResponseRow balance;
                _balances.TryGetValue(currency, out balance);
                // Results are combined with |=, so a single Changed event covers all currencies
                // updated in this pass.
                changed |= summary.Update(computeSummary(currency, balance, positionsByCurrency[currency]));
            }
            if (changed)
            {
                onChanged();
            }
        }

        private AccountSummaryData computeSummary(string currency, HistoricalBalanceResponse.ResponseRow balance, IEnumerable<IRealtimeInstrumentPosition> positions)
        {
            var data = new AccountSummaryData(currency, 0m);
            // A null realtime value counts as zero, so one unpriced position does not blank the
            // totals; InstrumentError and HasManualFills mark such cases instead.
            foreach (var position in positions)
            {
                var local = position.LocalRealtimeInfo;
                var gateway = position.GatewayRealtimeInfo;
                data.OTE += local.OTE ?? 0m;
                data.GatewayBasedOTE += gateway.OTE ?? 0m;
                data.UPL += local.UPL ?? 0m;
                data.MVO += local.MVO ?? 0m;
                data.GatewayBasedMVO += gateway.MVO ?? 0m;
                data.YesterdayBasedOte += local.YesterdayOTE ?? 0m;
                data.ProfitLoss += position.Position.ProfitLoss ?? 0m;
                data.HasManualFills |= position.Position.HasManualFills;
                data.InstrumentError |= local.InstrumentError;
            }
            data.GatewayBasedProfitLoss = data.ProfitLoss;
            // With no balance row the previous balance counts as zero, while CashExcess and
            // Collateral stay null.
            data.PreviousDayBalance = balance != null ? balance.Balance : 0m;
            // Example: previous balance 1000, profit/loss 50, OTE 20, MVO -5 and UPL 3 give
            // Balance 1050, NetLiquidity 1065, OteUpl 23, TotalOTEAndPL 70 and TotalOteUplAndPl
            // 73.
            data.Balance = data.PreviousDayBalance + data.ProfitLoss;
            data.CashExcess = balance != null ? balance.CashExcess : null;
            data.Collateral = balance != null ? balance.Collaterals : null;
            data.NetLiquidity = data.Balance + data.OTE + data.MVO;
            data.OteUpl = data.OTE + data.UPL;
            data.TotalOTEAndPL = data.OTE + data.ProfitLoss;
            data.TotalOteUplAndPl = data.OteUpl + data.ProfitLoss;
            // The rate converts from this currency to the current base currency for the account's
            // FCM, which is why base currency changes trigger a recalculation.
            data.CurrencyRate = AccountManagerHome.GetComponent().CurrencyRates.GetCurrencyRate(FcmId, currency, BaseCurrencySymbol);
            return data;
        }

        private void setSummariesDataComplete(bool dataComplete)
        {
            // Nothing is raised when the flag does not change.
            if (_summaries.DataComplete == dataComplete)
            {
                return;
            }
            _summaries.DataComplete = dataComplete;
            if (dataComplete)
            {
                // Completing the summaries initializes the account only if the positions are
                // already complete; the reverse order is handled in checkPositionsLoaded.
                IsInitialized |= _positions.DataComplete;
            }
            onChanged();
            var handler = AccountDataCompleteChanged;
            if (handler != null)
            {
                handler();
            }
        }

        private void onChanged()
        {
            var handler = Changed;
            if (handler != null)
            {
                handler(this);
            }
        }
    }
}
