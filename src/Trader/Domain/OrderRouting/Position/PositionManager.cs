/*
 * Keeps one position object and one realtime position object for each account and symbol, builds
 * them from fill transactions and manually entered trades, and tells bound collections when they
 * change. Fills from the order manager go through addTransaction and DispatchTrades into
 * PositionCollection, which creates positions on first use and raises PositionCreated. Position
 * changes are not sent to collections at once: each PositionThrottler records them and asks a
 * shared throttle timer to start, and on the timer's callback it sends one batch. While an account
 * is reloading from the gateway, between ProcessLoadingFromGatewayStarted and
 * ProcessLoadingFromGatewayCompleted, its old positions are kept in snapshots, its incoming fills
 * are buffered and its collection updates are held back. The completed call then releases the
 * snapshots, replays the buffered fills and sends the held updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.Instruments.Subscription;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Margins;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;
using QUAREVIA.Trader.Domain.OrderRouting.Transaction;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;
using Unity;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Domain.OrderRouting.Position
{
    /// <summary>
    /// Every method reads and writes plain dictionaries with no locking, so callers are expected to
    /// use one thread or handle synchronization themselves.
    /// </summary>
    internal sealed class PositionManagerImpl : IPositionManagerInternal
    {
        private readonly IOrderManager _orderManager;
        private readonly IOrderRoutingSettings _orderRoutingSettings;
        private readonly IManualFillsAdapter _manualFillsAdapter;
        private readonly ILogger _logger;
        private readonly PositionCollection _positionCollection;
        private readonly PositionThrottler<IInstrumentPosition> _instrumentPositionThrottler;
        private readonly PositionThrottler<IRealtimeInstrumentPosition> _realtimePositionThrottler;
        private readonly IThrottleTimer _throttleTimer;
        /// <summary>
        /// Holds the snapshot of old positions for each account that is reloading, keyed by account
        /// id and then by position UniqueIdentifier. Having an entry here for an account is the
        /// sign processTransactionReceived uses to buffer that account's fills.
        /// </summary>
        private readonly Dictionary<int, Dictionary<string, IInstrumentPosition>> _suspendedPositionsCopy = new Dictionary<int, Dictionary<string, IInstrumentPosition>>();
        /// <summary>
        /// Holds fills that arrived while their account was reloading, in arrival order, so they
        /// can be replayed in the same order once loading completes.
        /// </summary>
        private readonly Dictionary<int, LinkedList<ITransaction>> _collectedTransaction = new Dictionary<int, LinkedList<ITransaction>>();
        /// <summary>
        /// Holds the realtime counterpart of _suspendedPositionsCopy, filled in the same loop and
        /// released the same way.
        /// </summary>
        private readonly Dictionary<int, Dictionary<string, IRealtimeInstrumentPosition>> _suspendedRealtimePositionsCopy = new Dictionary<int, Dictionary<string, IRealtimeInstrumentPosition>>();
        /// <summary>
        /// Holds the ids of accounts whose stored manual fills have already been dispatched. This
        /// stops LoadManualFillsForAccount from applying the same fills twice. The id is removed
        /// when the account reloads or loses authorization.
        /// </summary>
        private readonly HashSet<int> _initializedWithManualFillsAccounts = new HashSet<int>();

        [InjectionConstructor]
        public PositionManagerImpl(
            [Dependency("OrderRoutingSettings")] IOrderRoutingSettings orderRoutingSettings,
            [Dependency("ManualFillsAdapter")] IManualFillsAdapter manualFillsAdapter,
            [Dependency("OrderManager")] IOrderManager orderManager,
            [Dependency("SubscriptionManager")] ISubscriptionManager subscriptionManager,
            [Dependency("MarginProvider")] IMarginProvider marginProvider,
            [Dependency("ThrottleTimerFactory")] IThrottleTimerFactory throttleTimerFactory,
            [Dependency("Logger")] ILogger logger)
        {

            // orderRoutingSettings, subscriptionManager and marginProvider are not checked here;
            // PositionCollection checks them when it is built below.
            QUAREVIAUtils.VerifyArgumentNotNull(orderManager, "orderManager");
            QUAREVIAUtils.VerifyArgumentNotNull(manualFillsAdapter, "manualFillsAdapter");
            QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");
            QUAREVIAUtils.VerifyArgumentNotNull(throttleTimerFactory, "throttleTimerFactory");

            // Both throttlers share this one timer. Its callback, processPositions, flushes both
            // of them, so a single tick sends instrument and realtime updates together.
            _throttleTimer = throttleTimerFactory.GetThrottleTimer(processPositions);
            // The delegate tells the throttler which account a position belongs to. It needs this
            // to skip or pick positions of suspended accounts.
            _instrumentPositionThrottler =
                new PositionThrottler<IInstrumentPosition>(_throttleTimer,
                    position => position.Account);

            // A realtime position has no account of its own, so its account is read through the
            // instrument position it wraps.
            _realtimePositionThrottler =
                new PositionThrottler<IRealtimeInstrumentPosition>(_throttleTimer,
                    realtimePosition => realtimePosition.Position.Account);

            _orderRoutingSettings = orderRoutingSettings;
            _manualFillsAdapter = manualFillsAdapter;
            _logger = logger;
            _orderManager = orderManager;
            _positionCollection =
                new PositionCollection(
                    _orderRoutingSettings,
                    subscriptionManager,
                    marginProvider,
                    logger,
                    _instrumentPositionThrottler,
                    _realtimePositionThrottler,
                    onPositionCreated
                );
            // Fills that arrived before this object existed are applied before the event is hooked
            // on the next line. This means pending fills are handled by the load, and later ones
            // by the event handler.
            loadTransactions();
            _orderManager.TransactionReceived += processTransactionReceived;
        }

        public event Action<IRealtimeInstrumentPosition> PositionCreated;

        /// <summary>
        /// Creates the position and its realtime pair if none exists yet, so this never returns
        /// null for valid arguments. Creating a position also raises PositionCreated.
        /// </summary>
        public IInstrumentPosition GetInstrumentPosition(
            IAccount account,
            string gatewaySymbolName)
        {
            return
                _positionCollection.GetPosition<IInstrumentPositionInternal>(
                    account,
                    gatewaySymbolName,
                    false);
        }

        public ICollection<IInstrumentPosition> GetAllInstrumentPositions()
        {
            return _positionCollection.GetAllInstrumentPositions();
        }

        /// <summary>
        /// Builds a filtered, sorted view over baseCollection. updateType chooses which throttler
        /// event list the view listens to, and so which kinds of change make it refresh.
        /// </summary>
        public IActiveCollection<IInstrumentPosition> GetInstrumentPositions<TBaseCollection>(
            IFilter<IInstrumentPosition> filters,
            ISort<IInstrumentPosition> sortCriterion,
            PositionCollectionUpdateType updateType,
            TBaseCollection baseCollection)
            where TBaseCollection : IEnumerable<IInstrumentPosition>
        {
            switch (updateType)
            {
                // None passes no listener manager, so the view is never told about position
                // changes.
                case PositionCollectionUpdateType.None:
                    return new InstrumentPositionCollection<TBaseCollection>(
                        filters, sortCriterion, baseCollection, (WeakEventListenerManager<IInstrumentPosition>)null);
                case PositionCollectionUpdateType.InstrumentChange:
                    return new InstrumentPositionCollection<TBaseCollection>(
                        filters, sortCriterion, baseCollection, _instrumentPositionThrottler.CollectionChangedByInstrument);
                case PositionCollectionUpdateType.NetPositionChange:
                    return new InstrumentPositionCollection<TBaseCollection>(
                        filters, sortCriterion, baseCollection, _instrumentPositionThrottler.CollectionChangedByNetPosition);
                case PositionCollectionUpdateType.Any:
                    return new InstrumentPositionCollection<TBaseCollection>(
                        filters, sortCriterion, baseCollection, _instrumentPositionThrottler.CollectionChangedByAny);
                // An unknown enum value is logged and checked. null is returned only if Verify
                // returns normally.
                default:
                    var errorText = "Unexpected updateType: " + updateType;
                    _logger.Error(errorText);
                    QUAREVIAUtils.Verify(false, errorText);
                    return null;
            }
        }
        
        /// <summary>
        /// Same lazy creation as GetInstrumentPosition, but returns the realtime half of the pair.
        /// </summary>
        public IRealtimeInstrumentPosition GetRealtimeInstrumentPosition(IAccount account, string gatewaySymbolName)
        {
            return
                _positionCollection.GetPosition<IRealtimeInstrumentPosition>(
                    account,
                    gatewaySymbolName,
                    true);
        }

        public ICollection<IRealtimeInstrumentPosition> GetAllRealtimeInstrumentPositions()
        {
            return _positionCollection.GetAllRealtimeInstrumentPositions();
        }

        public ICollection<IRealtimeInstrumentPosition> GetAllRealtimeInstrumentPositionsByAccountId(int accountId)
        {
            return _positionCollection.GetRealtimeInstrumentPositionsByAccountId(accountId);
        }

        /// <summary>
        /// Starts a reload for the given accounts. Current positions are snapshotted and taken out
        /// of the live collection, so the positions the gateway sends next are built fresh.
        /// Collections keep showing the old objects until ProcessLoadingFromGatewayCompleted
        /// releases them.
        /// </summary>
        public void ProcessLoadingFromGatewayStarted(ICollection<IAccountInternal> accounts)
        {
            foreach (IAccountInternal account in accounts)
            {
                //snapshot to compare after loading
                int accountId = account.AccountId;
                // The snapshot dictionaries are reused if an earlier Started call had no matching
                // Completed call, so old entries stay and are joined by the current ones.
                Dictionary<string, IInstrumentPosition> positions;
                if (!_suspendedPositionsCopy.TryGetValue(accountId, out positions))
                {
                    positions = new Dictionary<string, IInstrumentPosition>();
                    _suspendedPositionsCopy.Add(accountId, positions);
                }
                Dictionary<string, IRealtimeInstrumentPosition> realtimePositions;
                if (!_suspendedRealtimePositionsCopy.TryGetValue(accountId, out realtimePositions))
                {
                    realtimePositions = new Dictionary<string, IRealtimeInstrumentPosition>();
                    _suspendedRealtimePositionsCopy.Add(accountId, realtimePositions);
                }
                // The snapshot has to be taken before RemovePositionsForAccounts runs below,
                // because that call drops the per-account lists read here.
                foreach (IRealtimeInstrumentPosition position in _positionCollection.GetRealtimeInstrumentPositionsByAccountId(accountId))
                {
                    realtimePositions[position.UniqueIdentifier] = position;
                    positions[position.Position.UniqueIdentifier] = position.Position;
                }

                //to suppress not completed updates while position loading 
                account.ResetPositionUpdateCompleteness();
            }
            // The whole snapshot map is passed on, not only these accounts, so every account still
            // reloading has its suspended list rebuilt from its current snapshot.
            _instrumentPositionThrottler.SuspendCollectionsUpdate(_suspendedPositionsCopy);
            _realtimePositionThrottler.SuspendCollectionsUpdate(_suspendedRealtimePositionsCopy);
            // Positions are only taken out of the lookup maps here; they are not released. The
            // snapshot keeps them alive so they can be released later.
            _positionCollection.RemovePositionsForAccounts(accounts);
            // Forgets that manual fills were loaded for these accounts, so the next
            // LoadManualFillsForAccount call applies them again to the new positions.
            clearManualFillsForAccount(accounts);
        }

        /// <summary>
        /// Ends the reload of one account. The order of steps is needed: release the old snapshot
        /// objects, replay buffered fills into the new positions, drop pending updates for the old
        /// objects, stop buffering, then flush the updates of the new positions.
        /// </summary>
        public void ProcessLoadingFromGatewayCompleted(IAccountInternal account)
        {
            int accountId = account.AccountId;
            Dictionary<string, IInstrumentPosition> positionsCopy;
            if (_suspendedPositionsCopy.TryGetValue(accountId, out positionsCopy))
            {
                foreach (IInstrumentPosition position in positionsCopy.Values)
                {
                    ((InstrumentPositionImpl)position).Release();
                    // Takes the released object out of every bound collection, so views stop
                    // showing it.
                    BizCollectionBridge<IInstrumentPosition>.RemoveBizObjectFromAllCollections(position);
                }
                // Empties the dictionary in place. The throttler keeps its own list of these
                // positions, which ResumeCollectionsUpdate uses below.
                positionsCopy.Clear();
            }
            Dictionary<string, IRealtimeInstrumentPosition> realtimePositionsCopy;
            if (_suspendedRealtimePositionsCopy.TryGetValue(accountId, out realtimePositionsCopy))
            {
                foreach (IRealtimeInstrumentPosition realtimePosition in realtimePositionsCopy.Values)
                {
                    ((RealtimeInstrumentPositionImpl)realtimePosition).Release();
                    BizCollectionBridge<IRealtimeInstrumentPosition>.RemoveBizObjectFromAllCollections(realtimePosition);
                }
                realtimePositionsCopy.Clear();
            }

            // Buffered fills go straight to addTransaction rather than back through
            // processTransactionReceived. The snapshot entry still exists at this point, so that
            // path would only buffer them again.
            if (_collectedTransaction.ContainsKey(accountId))
            {
                var collectedTransactions = _collectedTransaction[accountId];
                foreach (var transaction in collectedTransactions)
                {
                    addTransaction(transaction, accountId);
                }
            }
            // Remove is a no-op when nothing was buffered for the account.
            _collectedTransaction.Remove(accountId);

            // Drops pending change entries whose identifiers match the snapshotted positions and
            // stops treating the account as suspended in each throttler.
            _instrumentPositionThrottler.ResumeCollectionsUpdate(accountId);
            _realtimePositionThrottler.ResumeCollectionsUpdate(accountId);

            // After these removals, new fills for the account are applied directly instead of
            // being buffered.
            _suspendedPositionsCopy.Remove(accountId);
            _suspendedRealtimePositionsCopy.Remove(accountId);
            // Sends at once the changes collected for this account's new positions during loading
            // and replay, without waiting for the timer.
            _instrumentPositionThrottler.UpdateCollectionsForAccount(accountId);
            _realtimePositionThrottler.UpdateCollectionsForAccount(accountId);
        }

        public void SaveManualFills()
        {
            _manualFillsAdapter.SaveFillsCollection();
        }

        /// <summary>
        /// Dispatches the stored manual fills for an account only once per load cycle. Example: a
        /// first call for account 7 dispatches its fills and records 7, and a second call returns
        /// at once until account 7 reloads or is revoked.
        /// </summary>
        public void LoadManualFillsForAccount(IAccount account)
        {
            if (_initializedWithManualFillsAccounts.Contains(account.AccountId)) return;
            // Filter is called with the account before its fills are read on the next line.
            _manualFillsAdapter.Filter(account);
            DispatchTrades(_manualFillsAdapter.GetFillsForAccount(account.AccountId), account.AccountId);
            _initializedWithManualFillsAccounts.Add(account.AccountId);
        }

        /// <summary>
        /// Tears down everything kept for an account that lost authorization. Snapshots and live
        /// positions are released and removed from every bound collection, and its manual-fill flag
        /// and buffered fills are forgotten.
        /// </summary>
        public void RevokeAuthorization(IAccountInternal account)
        {
            int accountId = account.AccountId;
            Dictionary<string, IInstrumentPosition> positionsCopy;
            if (_suspendedPositionsCopy.TryGetValue(accountId, out positionsCopy))
            {
                foreach (IInstrumentPosition position in positionsCopy.Values)
                {
                    ((InstrumentPositionImpl)position).Release();
                    BizCollectionBridge<IInstrumentPosition>.RemoveBizObjectFromAllCollections(position);
                }
                _suspendedPositionsCopy.Remove(accountId);
            }
            Dictionary<string, IRealtimeInstrumentPosition> realtimePositionsCopy;
            if (_suspendedRealtimePositionsCopy.TryGetValue(accountId, out realtimePositionsCopy))
            {
                foreach (IRealtimeInstrumentPosition realtimePosition in realtimePositionsCopy.Values)
                {
                    ((RealtimeInstrumentPositionImpl)realtimePosition).Release();
                    BizCollectionBridge<IRealtimeInstrumentPosition>.RemoveBizObjectFromAllCollections(realtimePosition);
                }
                _suspendedRealtimePositionsCopy.Remove(accountId);
            }
            // Live positions are released in pairs, the instrument position through the realtime
            // wrapper and then the wrapper itself, before both are dropped from the lookup maps.
            foreach (IRealtimeInstrumentPosition realtimePosition in _positionCollection.GetRealtimeInstrumentPositionsByAccountId(accountId))
            {
                ((InstrumentPositionImpl)realtimePosition.Position).Release();
                BizCollectionBridge<IInstrumentPosition>.RemoveBizObjectFromAllCollections(realtimePosition.Position);
                ((RealtimeInstrumentPositionImpl)realtimePosition).Release();
                BizCollectionBridge<IRealtimeInstrumentPosition>.RemoveBizObjectFromAllCollections(realtimePosition);
            }
            // After this, GetInstrumentPosition(int, string) returns null for this account while
            // the account manager reports it as unauthorized, so later fills for it are logged and
            // not applied.
            _positionCollection.RemovePositionsForAccounts(new[] { account });
            _initializedWithManualFillsAccounts.Remove(account.AccountId);
            _collectedTransaction.Remove(account.AccountId);
        }

        public IActiveCollection<IRealtimeInstrumentPosition> GetRealtimeInstrumentPositions<TBaseCollection>(
            IFilter<IRealtimeInstrumentPosition> filters,
            ISort<IRealtimeInstrumentPosition> sortCriterion,
            PositionCollectionUpdateType updateType,
            TBaseCollection baseCollection)
            where TBaseCollection : IEnumerable<IRealtimeInstrumentPosition>
        {
            switch (updateType)
            {
                case PositionCollectionUpdateType.None:
                    return new RealtimeInstrumentPositionCollection<TBaseCollection>(
                        filters, sortCriterion, baseCollection, null);
                case PositionCollectionUpdateType.InstrumentChange:
                    return new RealtimeInstrumentPositionCollection<TBaseCollection>(
                        filters, sortCriterion, baseCollection, _realtimePositionThrottler.CollectionChangedByInstrument);
                case PositionCollectionUpdateType.NetPositionChange:
                    return new RealtimeInstrumentPositionCollection<TBaseCollection>(
                        filters, sortCriterion, baseCollection, _realtimePositionThrottler.CollectionChangedByNetPosition);
                case PositionCollectionUpdateType.Any:
                    return new RealtimeInstrumentPositionCollection<TBaseCollection>(
                        filters, sortCriterion, baseCollection, _realtimePositionThrottler.CollectionChangedByAny);
                default:
                    string errorText = "Unexpected updateType: " + updateType;
                    _logger.Error(errorText);
                    QUAREVIAUtils.Verify(false, errorText);
                    return null;
            }
        }

        /// <summary>
        /// fillTime is given to ManualTrade in two argument positions. The trade is stored through
        /// the adapter first and then applied to the live position like any other trade.
        /// </summary>
        public void AddManualTrade(int accountId, DateTime fillTime, string fullSymbol, int longValue, int shortValue, decimal tradePrice, string currencySymbol, string displayPrice, SpeculationType? speculationType)
        {
            var tradeToAdd = new ManualTrade(fillTime, fullSymbol, longValue, shortValue, tradePrice, accountId, currencySymbol, displayPrice, fillTime, speculationType, _orderRoutingSettings);
            
            _manualFillsAdapter.AddFill(tradeToAdd);
            
            // Wrapped in a one-element array because DispatchTrades groups a sequence of trades by
            // symbol.
            DispatchTrades(new [] { tradeToAdd }, accountId);
        }

        /// <summary>
        /// Removes the fill from storage, then asks every position of the account to delete it. The
        /// positions are not told which symbol the fill belonged to.
        /// </summary>
        public void RemoveManualTrade(int accountId, int localTradeId)
        {
            _manualFillsAdapter.RemoveFill(localTradeId);

            foreach (IRealtimeInstrumentPosition position in GetAllRealtimeInstrumentPositionsByAccountId(accountId))
            {
                ((IInstrumentPositionInternal)position.Position).DeleteManualFill(localTradeId);
            }
        }

        public IEnumerable<ITrade> GetManualFillsForAccount(int accountId)
        {
            return _manualFillsAdapter.GetFillsForAccount(accountId);
        }

        /// <summary>
        /// Applies trades by symbol. Example: trades for ESZ, ESZ and NQZ make two groups, so the
        /// ESZ position gets one ProcessTrades call with two trades and the NQZ position gets one
        /// call with one trade.
        /// </summary>
        public void DispatchTrades(IEnumerable<ITrade> trades, int accountId)
        {
            foreach (var trade in trades.GroupBy(trade => trade.FullSymbol))
            {
                // This lookup creates the position if the account is known and authorized.
                // Otherwise it returns null, and the group is logged and skipped.
                IInstrumentPositionInternal position = _positionCollection.GetInstrumentPosition(accountId, trade.Key);
                if (position != null)
                {
                    position.ProcessTrades(trade);
                }
                else
                {
                    _logger.Error(string.Format("Trades was not applied because there is no position for AccountId={0} and Symbol={1}", accountId, trade.Key));
                }
            }
        }

        /// <summary>
        /// Asks the adapter to drop stored fills for account ids not in this set. A null set fails
        /// the check below.
        /// </summary>
        public void FilterManualFillsByInitialAccountList(HashSet<int> accounts)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(accounts, "accounts");

            _manualFillsAdapter.ClearFillsForNonexistentAccounts(accounts);
        }

        /// <summary>
        /// Empties the live positions and all pending throttler updates. Snapshots, buffered fills
        /// and the manual-fill flags kept by this class are left as they are.
        /// </summary>
        public void Clear()
        {
            _positionCollection.Clear();
            _instrumentPositionThrottler.Clear();
            _realtimePositionThrottler.Clear();
        }

        /// <summary>
        /// Handler for the order manager's TransactionReceived event. Only live fill-related
        /// transactions are used, and they are buffered while their account is reloading.
        /// </summary>
        private void processTransactionReceived(ITransaction transaction)
        {
            // we are expecting either that all transactions will be loaded before starting of
            // loading of positions, or all transactions will be loaded after loading of all
            // positions.

            if (transaction.IsHistorical)
            {
                return;
            }
            // Only these four fill types change positions; every other transaction type is
            // ignored.
            if (transaction.Type != OrderTransactionType.Fill
                && transaction.Type != OrderTransactionType.FillModified
                && transaction.Type != OrderTransactionType.FillCancelled
                && transaction.Type != OrderTransactionType.FillBusted)
            {
                return;
            }

            int accountId = transaction.AccountId;

            // A snapshot entry means the account is between ProcessLoadingFromGatewayStarted and
            // ProcessLoadingFromGatewayCompleted. Its new positions may not be complete yet, so
            // the fill waits in the buffer.
            if (_suspendedPositionsCopy.ContainsKey(accountId))
            {
                LinkedList<ITransaction> transactionsForAccount;
                if (!_collectedTransaction.TryGetValue(accountId, out transactionsForAccount))
                {
                    transactionsForAccount = new LinkedList<ITransaction>();
                    _collectedTransaction[accountId] = transactionsForAccount;
                }
                transactionsForAccount.AddLast(transaction);
                return;
            }

            addTransaction(transaction, accountId);
        }

        /// <summary>
        /// Applies one transaction. A single leg goes to applyTransactionTrade. Several legs are
        /// turned into trades and sent through DispatchTrades grouped by symbol. A transaction with
        /// no legs only removes the fill it refers to.
        /// </summary>
        private void addTransaction(ITransaction transaction, int accountId)
        {
            // Modified transaction changes and adds fill, but also contains reference to original
            // fill which should be removed

            removeReferencedTransaction(transaction, accountId);

            // The enumerator is stepped by hand so the code can tell zero, one or several legs
            // apart without counting the whole sequence.
            var legsEnumerator = transaction.TransactionLegs.GetEnumerator();
            if (!legsEnumerator.MoveNext())
            {
                return;
            }
            var currentLeg = legsEnumerator.Current;
            if (!legsEnumerator.MoveNext())
            {
                // if there is only one leg
                applyTransactionTrade(transaction, accountId, currentLeg);
                return;
            }
            // The multi-leg path looks up the account itself to read LastStatementDate, and stops
            // quietly if the account is unknown.
            IAccount account = ComponentHome<IAccountManager>.GetComponent().GetAccount(transaction.AccountId);
            if (account == null) return;
            // Legs dated on or before the account's last statement date are dropped here without a
            // warning. The single-leg path logs a warning for the same case.
            List<ITrade> tradesInTransaction = transaction.TransactionLegs
                .Where(item => item.StatementDate > account.LastStatementDate)
                    .Select(transactionLeg => TradeImpl.CreateFromTransactionLeg(transactionLeg, transaction.TransactionId, accountId, _positionCollection.OrderRoutingSettings))
                        .ToList();
            DispatchTrades(tradesInTransaction, accountId);
        }

        /// <summary>
        /// Checks a single leg's statement date against the account of its position. Example: a leg
        /// dated the same day as LastStatementDate fails the strict check and is logged as a
        /// warning.
        /// </summary>
        private void applyTransactionTrade(ITransaction transaction, int accountId, ITransactionLeg currentLeg)
        {
            var tradeData = TradeImpl.CreateFromTransactionLeg(currentLeg, transaction.TransactionId, accountId, _positionCollection.OrderRoutingSettings);

            // This lookup creates the position if needed, so the statement-date check below reads
            // the account through the position.
            IInstrumentPositionInternal position = _positionCollection.GetInstrumentPosition(accountId, tradeData.FullSymbol);
            if (position != null)
            {
                if (tradeData.StatementDate > position.Account.LastStatementDate)
                {
                    position.ProcessTrade(tradeData);
                }
                else
                {
                    _logger.Warn(string.Format("Trade was not applied because trade statement date ({0}) is less than statement date of account({1})", tradeData.StatementDate, position.Account.LastStatementDate));
                }
            }
            else
            {
                _logger.Error(string.Format("Trade was not applied because there is no position for AccountId={0} and Symbol={1}", accountId, tradeData.FullSymbol));
            }
        }

        /// <summary>
        /// A busted, modified or cancelled fill refers to an earlier fill. That fill is deleted
        /// from every position of the account before any new legs are applied, so a modification
        /// replaces the old trade instead of being added to it.
        /// </summary>
        private void removeReferencedTransaction(ITransaction transaction, int accountId)
        {
            // Modified or cancelled/busted transaction contains reference to original fill
            // which should be removed
            if ((transaction.Type == OrderTransactionType.FillBusted
                || transaction.Type == OrderTransactionType.FillModified
                || transaction.Type == OrderTransactionType.FillCancelled)
                && transaction.ReferenceTransactionId.IsValid)
            {
                // The trade's symbol is not known from the reference id alone, so each position of
                // the account is asked to delete it.
                foreach (var position in _positionCollection.GetInstrumentPositionsByAccountId(accountId))
                {
                    ((IInstrumentPositionInternal)position).DeleteTrade(transaction.ReferenceTransactionId);
                }
            }
        }

        /// <summary>
        /// Called once from the constructor. It applies the live fills the order manager already
        /// holds, before the TransactionReceived event is hooked.
        /// </summary>
        private void loadTransactions()
        {
            // The filters combine with &, so only fill transactions that are not historical are
            // loaded. This matches the IsHistorical check in processTransactionReceived.
            ITransactionCollection transactions = _orderManager.GetTransactionBizCollection(
                                    new TransactionTypeTransactionFilter(TransactionType.Fill)
                                    & new HistoricalTransactionFilter(false));
            // this method should be called before any position created, so filtering rule should be
            // strong enough
            if (transactions.Count > 0)
            {
                // The count is logged only when gateway logging is enabled on the shared logger.
                if (ComponentHome<ILogger>.GetComponent().IsGWLoggingEnabled)
                {
                    ComponentHome<ILogger>.GetComponent().Debug(String.Format("AccountBiz.Initialize: There are already {0} fills received before account created. Starting to process it.", transactions.Count));
                }

                foreach (ITransaction fill in transactions)
                {
                    addTransaction(fill, fill.AccountId);
                }
            }
        }

        /// <summary>
        /// Called by PositionCollection right after a new position pair is created. It raises
        /// PositionCreated with the realtime half.
        /// </summary>
        private void onPositionCreated(IRealtimeInstrumentPosition realtimeInstrumentPosition)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a null reference.
            var tmp = PositionCreated;
            if (tmp != null)
            {
                tmp(realtimeInstrumentPosition);
            }
        }

        /// <summary>
        /// Timer callback. Each throttler sends the changes it has collected since the last tick.
        /// </summary>
        private void processPositions()
        {
            _instrumentPositionThrottler.UpdateCollectionsThrottled();
            _realtimePositionThrottler.UpdateCollectionsThrottled();
        }

        /// <summary>
        /// Despite its name, this only clears the per-account flag; stored fills stay in the
        /// adapter and are applied again by the next LoadManualFillsForAccount call.
        /// </summary>
        private void clearManualFillsForAccount(IEnumerable<IAccountInternal> accounts)
        {
            foreach (IAccountInternal account in accounts)
            {
                _initializedWithManualFillsAccounts.Remove(account.AccountId);
            }
        }

        /// <summary>
        /// Stores every position in four maps: two keyed by account id plus symbol, and two lists
        /// grouped by account id. Entries are added as instrument and realtime pairs in
        /// GetPosition, and removed by whole account or all at once.
        /// </summary>
        private sealed class PositionCollection
        {
            /// <summary>
            /// Returned for accounts with no positions. One shared instance is returned to every
            /// caller, so it must stay empty.
            /// </summary>
            private static readonly LinkedList<IInstrumentPosition> EMPTY_INSTRUMENT_COLLECTION = new LinkedList<IInstrumentPosition>();
            private static readonly LinkedList<IRealtimeInstrumentPosition> EMPTY_REALTIME_COLLECTION = new LinkedList<IRealtimeInstrumentPosition>();
            private readonly IOrderRoutingSettings _orderRoutingSettings;
            private readonly ISubscriptionManager _subscriptionManager;
            private readonly IMarginProvider _marginProvider;
            private readonly ILogger _logger;
            private readonly PositionThrottler<IInstrumentPosition> _instrumentPositionThrottler;
            private readonly PositionThrottler<IRealtimeInstrumentPosition> _realtimePositionThrottler;
            private readonly Action<IRealtimeInstrumentPosition> _positionCreatedHandler;
            private readonly Dictionary<int, LinkedList<IInstrumentPosition>> _positionsByAccountId = new Dictionary<int, LinkedList<IInstrumentPosition>>();
            private readonly Dictionary<int, LinkedList<IRealtimeInstrumentPosition>> _realtimePositionsByAccountId = new Dictionary<int, LinkedList<IRealtimeInstrumentPosition>>();
            /// <summary>
            /// Keyed by the string from getPositionKey. _realtimeInstrumentPositions uses the same
            /// key for the paired realtime object.
            /// </summary>
            private readonly Dictionary<string, IInstrumentPosition> _instrumentPositions = new Dictionary<string, IInstrumentPosition>();
            private readonly Dictionary<string, IRealtimeInstrumentPosition> _realtimeInstrumentPositions = new Dictionary<string, IRealtimeInstrumentPosition>();

            public PositionCollection(
                IOrderRoutingSettings orderRoutingSettings,
                ISubscriptionManager subscriptionManager,
                IMarginProvider marginProvider,
                ILogger logger,
                PositionThrottler<IInstrumentPosition> instrumentPositionThrottler,
                PositionThrottler<IRealtimeInstrumentPosition> realtimePositionThrottler,
                Action<IRealtimeInstrumentPosition> positionCreatedHandler)
            {
                QUAREVIAUtils.VerifyArgumentNotNull(orderRoutingSettings, "orderRoutingSettings");
                QUAREVIAUtils.VerifyArgumentNotNull(subscriptionManager, "subscriptionManager");
                QUAREVIAUtils.VerifyArgumentNotNull(marginProvider, "marginProvider");
                _orderRoutingSettings = orderRoutingSettings;
                _realtimePositionThrottler = realtimePositionThrottler;
                _positionCreatedHandler = positionCreatedHandler;
                _instrumentPositionThrottler = instrumentPositionThrottler;
                _logger = logger;
                _marginProvider = marginProvider;
                _subscriptionManager = subscriptionManager;
                // Both settings changes lead to the same handler, which gives each live position a
                // new trade matcher for the current matching type.
                _orderRoutingSettings.TradesMatchingTypeChanged += processTradeMatchingTypeChanged;
                _orderRoutingSettings.UseYesterdaySettlementPriceChanged += processTradeMatchingTypeChanged;
            }

            private void processTradeMatchingTypeChanged()
            {
                // Positions created after this call get the current matching type in GetPosition,
                // so only existing ones need updating here.
                foreach (IInstrumentPositionInternal position in _instrumentPositions.Values)
                {
                    position.ChangeTradeMatcher(TradeMatcherFactory.GetTradeMatcher(
                        position.Account, _orderRoutingSettings.TradesMatchingType));
                }
            }

            public IOrderRoutingSettings OrderRoutingSettings
            {
                get { return _orderRoutingSettings; }
            }

            /// <summary>
            /// Returns the existing position for the account and symbol, or creates the instrument
            /// and realtime pair, indexes both and reports the realtime one. isRealtimePosition
            /// chooses which half is returned, and TPosition must match that choice or the cast
            /// fails.
            /// </summary>
            public TPosition GetPosition<TPosition>(IAccount account, string gatewaySymbolName, bool isRealtimePosition)
            {
                QUAREVIAUtils.VerifyArgumentNotNull(account, "account");
                QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(gatewaySymbolName, "gatewaySymbolName");

                // Example: account 12 and symbol ESZ give the key "12ESZ".
                string key = getPositionKey(account.AccountId, gatewaySymbolName);
                IInstrumentPosition instrumentPosition;
                IRealtimeInstrumentPosition realtimeInstrumentPosition;
                if (!_instrumentPositions.TryGetValue(key, out instrumentPosition))
                {
                    TradeMatcherBase tradeMatcher =
                        TradeMatcherFactory.GetTradeMatcher(account, _orderRoutingSettings.TradesMatchingType);
                    // The position reports its changes to the instrument throttler's two
                    // callbacks, which collect them for the next timer tick.
                    instrumentPosition = new InstrumentPositionImpl(
                        gatewaySymbolName, 
                        account, 
                        tradeMatcher,
                        _instrumentPositionThrottler.PositionChangedByNetPosition,
                        _instrumentPositionThrottler.PositionChangedByInstrument,
                        _subscriptionManager);
                    _instrumentPositions.Add(key, instrumentPosition);
                    // The realtime wrapper takes its second settings object from the margin info
                    // of the account. It reports its changes to the realtime throttler.
                    realtimeInstrumentPosition =
                        new RealtimeInstrumentPositionImpl(
                            (IInstrumentPositionInternal)instrumentPosition,
                            _orderRoutingSettings,
                            _marginProvider.GetMarginInfoByAccountId(account.AccountId).OrderRoutingSettings,
                            _realtimePositionThrottler.PositionChangedByNetPosition,
                            _realtimePositionThrottler.PositionChangedByInstrument);

                    _realtimeInstrumentPositions.Add(key, realtimeInstrumentPosition);
                    LinkedList<IInstrumentPosition> instrumentPositions;
                    if (!_positionsByAccountId.TryGetValue(account.AccountId, out instrumentPositions))
                    {
                        instrumentPositions = new LinkedList<IInstrumentPosition>();
                        _positionsByAccountId.Add(account.AccountId, instrumentPositions);
                    }
                    instrumentPositions.AddLast(instrumentPosition);

                    LinkedList<IRealtimeInstrumentPosition> realtimePositions;
                    if (!_realtimePositionsByAccountId.TryGetValue(account.AccountId, out realtimePositions))
                    {
                        realtimePositions = new LinkedList<IRealtimeInstrumentPosition>();
                        _realtimePositionsByAccountId.Add(account.AccountId, realtimePositions);
                    }
                    realtimePositions.AddLast(realtimeInstrumentPosition);
                    // The handler is called only after all four maps hold the new pair, so a
                    // listener that looks it up finds it.
                    _positionCreatedHandler(realtimeInstrumentPosition);
                }
                else
                {
                    // An instrument position without its realtime pair should not happen, because
                    // both are added and removed together. This is logged and checked by Verify.
                    if (!_realtimeInstrumentPositions.TryGetValue(key, out realtimeInstrumentPosition))
                    {
                        string errorText = "Could not find realtime position for" + key;
                        _logger.Error(errorText);
                        QUAREVIAUtils.Verify(false, errorText);
                    }
                }
                if (!isRealtimePosition)
                {
                    return (TPosition)instrumentPosition;
                }
                return (TPosition)realtimeInstrumentPosition;
            }

            /// <summary>
            /// Returns the live list, not a copy, so adding positions while a caller iterates it
            /// breaks that iteration.
            /// </summary>
            public ICollection<IInstrumentPosition> GetInstrumentPositionsByAccountId(int accountId)
            {
                LinkedList<IInstrumentPosition> positions;
                if (!_positionsByAccountId.TryGetValue(accountId, out positions))
                {
                    return EMPTY_INSTRUMENT_COLLECTION;
                }
                return positions;
            }

            public ICollection<IRealtimeInstrumentPosition> GetRealtimeInstrumentPositionsByAccountId(int accountId)
            {
                LinkedList<IRealtimeInstrumentPosition> realtimePositions;
                if (!_realtimePositionsByAccountId.TryGetValue(accountId, out realtimePositions))
                {
                    return EMPTY_REALTIME_COLLECTION;
                }
                return realtimePositions;
            }

            public void Clear()
            {
                _instrumentPositions.Clear();
                _realtimeInstrumentPositions.Clear();
                _positionsByAccountId.Clear();
                _realtimePositionsByAccountId.Clear();
            }

            /// <summary>
            /// Only drops map entries; releasing the objects and removing them from bound
            /// collections is the caller's job. Accounts with no positions are skipped.
            /// </summary>
            public void RemovePositionsForAccounts(IEnumerable<IAccountInternal> accountList)
            {
                foreach (IAccountInternal account in accountList)
                {
                    int accountId = account.AccountId;
                    LinkedList<IInstrumentPosition> positions;
                    if (_positionsByAccountId.TryGetValue(accountId, out positions))
                    {
                        foreach (IInstrumentPosition position in positions)
                        {
                            // Each key is rebuilt from the position's account id and FullSymbol,
                            // and the same key removes both the instrument and the realtime entry.
                            string key = getPositionKey(position.Account.AccountId, position.FullSymbol);
                            _instrumentPositions.Remove(key);
                            _realtimeInstrumentPositions.Remove(key);
                        }
                        // The realtime list is removed only inside this branch, which holds when
                        // the account had an instrument list. GetPosition always creates the two
                        // lists together.
                        _positionsByAccountId.Remove(accountId);
                        _realtimePositionsByAccountId.Remove(accountId);
                    }
                }
            }


            /// <summary>
            /// Returns the dictionary's live Values view, which changes as positions are added or
            /// removed.
            /// </summary>
            public ICollection<IInstrumentPosition> GetAllInstrumentPositions()
            {
                return _instrumentPositions.Values;
            }

            public ICollection<IRealtimeInstrumentPosition> GetAllRealtimeInstrumentPositions()
            {
                return _realtimeInstrumentPositions.Values;
            }

            /// <summary>
            /// Unlike GetPosition, this creates a position only for an account the account manager
            /// knows and reports as authorized. Otherwise it returns null, which callers log as an
            /// unapplied trade.
            /// </summary>
            public IInstrumentPositionInternal GetInstrumentPosition(int accountId, string fullSymbol)
            {
                string key = getPositionKey(accountId, fullSymbol);
                IInstrumentPosition position;
                if (_instrumentPositions.TryGetValue(key, out position))
                {
                    return (IInstrumentPositionInternal)position;
                }
                IAccount account = ComponentHome<IAccountManager>.GetComponent().GetAccount(accountId);
                // skipping unauthorized accounts
                return account == null || !account.IsAuthorized
                    ? null
                    : (IInstrumentPositionInternal)GetPosition<IInstrumentPosition>(account, fullSymbol, false);
            }

            private static string getPositionKey(int accountId, string gatewaySymbolName)
            {
                return accountId + gatewaySymbolName;
            }
        }

        /// <summary>
        /// Merges change reports for positions of type TPosition, keyed by UniqueIdentifier, and
        /// sends them on timer ticks to three listener lists: any change, instrument change and
        /// net-position change. Accounts that are reloading can be suspended, and their changes are
        /// then held back until the owner flushes them.
        /// </summary>
        private sealed class PositionThrottler<TPosition> where TPosition : IIdentityProvider<string>
        {
            /// <summary>
            /// Gives the throttler a way to find a position's account, so it can sort changes by
            /// account while some are suspended.
            /// </summary>
            public delegate IAccount GetAccountProperty(TPosition position);

            private readonly IThrottleTimer _throttleTimer;
            private readonly GetAccountProperty _getAccountPropertyDelegate;

            /// <summary>
            /// Handed to each new position as its change callback. It only records the change;
            /// nothing is sent until a flush.
            /// </summary>
            public Action<TPosition> PositionChangedByInstrument { get; private set; }
            public Action<TPosition> PositionChangedByNetPosition { get; private set; }
            /// <summary>
            /// Views built with updateType Any listen here. It fires for every position sent in a
            /// flush, at most once per position per flush.
            /// </summary>
            public WeakEventListenerManager<TPosition> CollectionChangedByAny { get; private set; }
            public WeakEventListenerManager<TPosition> CollectionChangedByInstrument { get; private set; }
            public WeakEventListenerManager<TPosition> CollectionChangedByNetPosition { get; private set; }

            /// <summary>
            /// Keyed by UniqueIdentifier, so repeated changes of one position between ticks merge.
            /// Example: three net-position changes before a tick leave one entry and produce one
            /// NetPosition event and one Any event.
            /// </summary>
            private readonly Dictionary<string, TPosition> _changedByInstrument = new Dictionary<string, TPosition>();
            private readonly Dictionary<string, TPosition> _changedByNetPosition = new Dictionary<string, TPosition>();
            /// <summary>
            /// Per suspended account, the old snapshotted positions. Having an entry means that
            /// account's other pending changes are held back by timer flushes.
            /// </summary>
            private readonly Dictionary<int, LinkedList<TPosition>> _suspendedPositions = new Dictionary<int, LinkedList<TPosition>>();

            public PositionThrottler(IThrottleTimer throttleTimer, GetAccountProperty getAccountPropertyDelegate)
            {
                _throttleTimer = throttleTimer;
                _getAccountPropertyDelegate = getAccountPropertyDelegate;
                CollectionChangedByAny = new WeakEventListenerManager<TPosition>();
                CollectionChangedByInstrument = new WeakEventListenerManager<TPosition>();
                CollectionChangedByNetPosition = new WeakEventListenerManager<TPosition>();
                PositionChangedByInstrument = changedByInstrument;
                PositionChangedByNetPosition = changeByNetPosition;
            }

            /// <summary>
            /// Called on every timer tick. With no suspended accounts, everything pending is sent
            /// and cleared. Otherwise, only the snapshotted positions and positions of accounts
            /// that are not suspended are sent.
            /// </summary>
            public void UpdateCollectionsThrottled()
            {
                if (_suspendedPositions.Count > 0)
                {
                    sendSuspendedPositions();
                    sendPositionsForNotSuspendedAccounts();
                    return;
                }

                sendAllPositions();
            }

            /// <summary>
            /// Used when an account finishes reloading, to send its held-back changes without
            /// waiting for the next tick.
            /// </summary>
            public void UpdateCollectionsForAccount(int accountId)
            {
                sendPositionsUpdateForAccount(accountId);
            }

            public void Clear()
            {
                _changedByInstrument.Clear();
                _changedByNetPosition.Clear();
                _suspendedPositions.Clear();
            }

            /// <summary>
            /// Starts holding back updates for each account in the map. A list already kept for an
            /// account is cleared and refilled from the given snapshot.
            /// </summary>
            public void SuspendCollectionsUpdate(IDictionary<int, Dictionary<string, TPosition>> oldPositionsCopy)
            {
                foreach (int accountId in oldPositionsCopy.Keys)
                {
                    LinkedList<TPosition> unprocessedPositions;
                    if (!_suspendedPositions.TryGetValue(accountId, out unprocessedPositions))
                    {
                        unprocessedPositions = new LinkedList<TPosition>();
                        _suspendedPositions.Add(accountId, unprocessedPositions);
                    }
                    else
                    {
                        unprocessedPositions.Clear();
                    }

                    foreach (TPosition position in oldPositionsCopy[accountId].Values)
                    {
                        unprocessedPositions.AddLast(position);
                    }
                }
            }

            /// <summary>
            /// Stops suspending an account. Pending changes keyed by its snapshotted positions'
            /// identifiers are dropped before the account entry is removed. An account that was not
            /// suspended is left alone.
            /// </summary>
            public void ResumeCollectionsUpdate(int accountId)
            {
                LinkedList<TPosition> positions;
                if (!_suspendedPositions.TryGetValue(accountId, out positions)) return;
                foreach (TPosition position in positions)
                {
                    _changedByInstrument.Remove(position.UniqueIdentifier);
                    _changedByNetPosition.Remove(position.UniqueIdentifier);
                }
                _suspendedPositions.Remove(accountId);
            }

            /// <summary>
            /// Records an instrument change and asks the shared timer to start, so a flush follows.
            /// </summary>
            private void changedByInstrument(TPosition position)
            {
                _changedByInstrument[position.UniqueIdentifier] = position;
                _throttleTimer.TryStart();
            }

            private void changeByNetPosition(TPosition position)
            {
                _changedByNetPosition[position.UniqueIdentifier] = position;
                _throttleTimer.TryStart();
            }

            private void onCollectionChangedByAny(TPosition position)
            {
                CollectionChangedByAny.SendEvent(position);
            }

            private void onCollectionChangedByInstrument(TPosition position)
            {
                CollectionChangedByInstrument.SendEvent(position);
            }

            private void onCollectionChangedByNetPosition(TPosition position)
            {
                CollectionChangedByNetPosition.SendEvent(position);
            }

            private void sendSuspendedPositions()
            {
                // Changes to old snapshotted positions are still sent while their account is
                // suspended, so views that still show those objects stay current until they are
                // removed.
                foreach (TPosition position in _suspendedPositions.Values.SelectMany(list => list))
                {
                    // If a position has both kinds of change, both are sent in the instrument
                    // branch and the net entry is removed. The check below then finds nothing, so
                    // Any fires only once.
                    if (_changedByInstrument.ContainsKey(position.UniqueIdentifier))
                    {
                        onCollectionChangedByAny(position);
                        onCollectionChangedByInstrument(position);
                        _changedByInstrument.Remove(position.UniqueIdentifier);
                        if (_changedByNetPosition.ContainsKey(position.UniqueIdentifier))
                        {
                            onCollectionChangedByNetPosition(position);
                            _changedByNetPosition.Remove(position.UniqueIdentifier);
                        }
                    }

                    if (_changedByNetPosition.ContainsKey(position.UniqueIdentifier))
                    {
                        onCollectionChangedByAny(position);
                        onCollectionChangedByNetPosition(position);
                        _changedByNetPosition.Remove(position.UniqueIdentifier);
                    }
                }
            }

            /// <summary>
            /// Sends changes for accounts that are not suspended and leaves entries of suspended
            /// accounts in place for UpdateCollectionsForAccount to send later.
            /// </summary>
            private void sendPositionsForNotSuspendedAccounts()
            {
                // Loops over a snapshot array because entries are removed from the same dictionary
                // inside the loop.
                foreach (var changedPosition in _changedByInstrument.ToArray())
                {
                    IAccount account = _getAccountPropertyDelegate(changedPosition.Value);
                    if (_suspendedPositions.ContainsKey(account.AccountId))
                    {
                        continue;
                    }
                    onCollectionChangedByAny(changedPosition.Value);
                    onCollectionChangedByInstrument(changedPosition.Value);
                    if (_changedByNetPosition.ContainsKey(changedPosition.Key))
                    {
                        _changedByNetPosition.Remove(changedPosition.Key);
                        onCollectionChangedByNetPosition(changedPosition.Value);
                    }
                    _changedByInstrument.Remove(changedPosition.Key);
                }

                // Net-only changes are sent here. Positions that also had an instrument change
                // were already sent and removed in the loop above.
                foreach (TPosition position in _changedByNetPosition.Values.ToArray())
                {
                    IAccount account = _getAccountPropertyDelegate(position);
                    if (_suspendedPositions.ContainsKey(account.AccountId))
                    {
                        continue;
                    }
                    onCollectionChangedByAny(position);
                    onCollectionChangedByNetPosition(position);
                    _changedByNetPosition.Remove(position.UniqueIdentifier);
                }
            }

            /// <summary>
            /// The instrument loop removes entries only from _changedByNetPosition. The dictionary
            /// it iterates is emptied by the Clear call at the end, which also empties
            /// _suspendedPositions, though this path is used only when that map is already empty.
            /// </summary>
            private void sendAllPositions()
            {
                foreach (var changedPosition in _changedByInstrument)
                {
                    onCollectionChangedByAny(changedPosition.Value);
                    onCollectionChangedByInstrument(changedPosition.Value);
                    if (_changedByNetPosition.ContainsKey(changedPosition.Key))
                    {
                        _changedByNetPosition.Remove(changedPosition.Key);
                        onCollectionChangedByNetPosition(changedPosition.Value);
                    }
                }

                foreach (TPosition position in _changedByNetPosition.Values)
                {
                    onCollectionChangedByAny(position);
                    onCollectionChangedByNetPosition(position);
                }

                Clear();
            }

            /// <summary>
            /// Sends one account's pending changes, instrument changes first and then net-only
            /// ones, using the same once-per-position order as the other send methods.
            /// </summary>
            private void sendPositionsUpdateForAccount(int accountId)
            {
                foreach (TPosition position in getPositionsFilteredByAccount(_changedByInstrument, accountId))
                {
                    onCollectionChangedByAny(position);
                    onCollectionChangedByInstrument(position);
                    if (_changedByNetPosition.ContainsKey(position.UniqueIdentifier))
                    {
                        _changedByNetPosition.Remove(position.UniqueIdentifier);
                        onCollectionChangedByNetPosition(position);
                    }

                    _changedByInstrument.Remove(position.UniqueIdentifier);
                }

                foreach (TPosition position in getPositionsFilteredByAccount(_changedByNetPosition, accountId))
                {
                    onCollectionChangedByAny(position);
                    onCollectionChangedByNetPosition(position);
                    _changedByNetPosition.Remove(position.UniqueIdentifier);
                }
            }

            /// <summary>
            /// Returns a list rather than a lazy query, so callers can remove entries from the same
            /// dictionary while looping over the result.
            /// </summary>
            private IEnumerable<TPosition> getPositionsFilteredByAccount(Dictionary<string, TPosition> dictionary, int accountId)
            {
                return dictionary.Values.Where(position => _getAccountPropertyDelegate(position).AccountId == accountId).ToList();
            }
        }
    }
}
