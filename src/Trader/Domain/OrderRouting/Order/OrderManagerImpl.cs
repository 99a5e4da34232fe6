/*
 * Keeps the client-side book of orders, their transactions and their compound order chains, built
 * both from gateway order events and query responses and from the order actions the client sends
 * itself. Every outgoing action goes through SendOrderAction. It registers placed orders locally,
 * builds or merges chains for compound messages, hands the message to a rate-limited action queue
 * and marks the affected orders as having an action in flight. Incoming status arrays flow through
 * applyOrderStatus into order objects, chain trees, transactions and the bracket controller, while
 * reject messages and alert-worthy transactions raise events. Start must run before status
 * handling or market conversion, because it creates the algorithm id engine and the bracket
 * controller that those paths use. Connect, reconnect, statement and authorization events clear or
 * prune the shared dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using QUAREVIA.Trader.Core;
using QUAREVIA.Trader.Core.Config;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;
using QUAREVIA.Trader.Domain.Instruments.TimeManager;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.EnvironmentChange;
using QUAREVIA.Trader.Domain.OrderRouting.Order.Bracket;
using QUAREVIA.Trader.Domain.OrderRouting.Order.Chain;
using QUAREVIA.Trader.Domain.OrderRouting.Order.NotificationPreferences;
using QUAREVIA.Trader.Domain.OrderRouting.Queries;
using QUAREVIA.Trader.Domain.OrderRouting.Transaction;
using Unity;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    /// <summary>
    /// Actual implementation of the order manager.
    /// This class receives data from gateway and maintains list of order objects based on this data.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Reviewed. Suppression is OK here.")]
    internal sealed class OrderManagerImpl : IOrderManager, IRunnableComponent, IEnvironmentChangeProcessor
    {
        #region Private constants

        /// <summary>
        /// Metric tag attached to the replacement market order that placeMarketOrder sends once a
        /// converted order is cancelled; the value is passed to OrderMetrics unchanged.
        /// </summary>
        private const string CONVERT_TO_MARKET_PLACE_ORDER_METRIC = "_33";
        /// <summary>
        /// Metric tag attached to the cancel message that ConvertToMarket sends as the first step
        /// of a conversion.
        /// </summary>
        private const string CONVERT_TO_MKT_CANCEL_ORDER_METRIC = "_34";

        #endregion

        #region private members
        /// <summary>
        /// stored orders are in this collection. the key is object that stores part of data from gateway.
        /// </summary>
        private readonly Dictionary<OrderKey, IOrder> _allOrdersByKey = new Dictionary<OrderKey, IOrder>();
        /// <summary>
        /// Orders with a pending convert-to-market request, keyed like _allOrdersByKey and holding
        /// the options to reuse for the replacement order. ConvertToMarket adds entries. They are
        /// removed when the order is cancelled and replaced, reaches a final state, is rejected or
        /// is pruned. signOffForConvertingToMarket detaches the Changed handlers but keeps the
        /// entries of still-known orders, so checkPendingConversionToMarket can resume the
        /// conversion when the same key is seen again after a reconnect.
        /// </summary>
        private readonly Dictionary<OrderKey, OrderActionOptions> _toBeConvertedToMarket = new Dictionary<OrderKey, OrderActionOptions>();
        /// <summary>
        /// Every known transaction, keyed by gateway transaction id plus account. Transactions that
        /// arrive with the id "0" are stored under a substitute negative id taken from
        /// _newGatewayIdForIncorrectTransactions.
        /// </summary>
        private readonly Dictionary<TransactionKey, ITransaction> _allTransactionsByKey = new Dictionary<TransactionKey, ITransaction>();
        /// <summary>
        /// Index of transactions by the key of the transaction they reference. When several
        /// transactions reference the same key, only the first one stored is kept. It is used
        /// together with _allTransactionsByKey by ReferencedTransactionsHelper.
        /// </summary>
        private readonly Dictionary<TransactionKey, ITransaction> _transactionsByReferencedKey = new Dictionary<TransactionKey, ITransaction>();

        /// <summary>
        /// Chain items that currently stand as roots, keyed by client compound GUID. Whenever a
        /// compound is nested into another one, its entry is removed here. Whenever
        /// rejectInClientStateChainItems detaches a confirmed child, that child is added here, so
        /// this map tracks only top-level chains.
        /// </summary>
        private readonly Dictionary<Guid, IOrderChain> _allOrderChainRootsByGuid = new Dictionary<Guid, IOrderChain>();
        private readonly ILogger _logger;
        private readonly IGatewaySession _gatewaySession;
        private readonly IQueryManager _queryManager;
        /// <summary>
        /// Created in Start and null before it. placeMarketOrder, applyOrderStatus,
        /// restoreBracketOrder and Stop all dereference it.
        /// </summary>
        private IBracketOrdersController _bracketOrdersController;
        /// <summary>
        /// Created in Start and shared with the bracket controller; applyOrderStatus feeds every
        /// non-empty status batch into it before the orders are applied.
        /// </summary>
        private AlgorithmIdEngine _algorithmIdEngine;
        /// <summary>
        /// Single queue for all outgoing actions. It is created in the constructor with per-session
        /// and per-account limits and an interval from Configuration, and it measures time through
        /// an Environment.TickCount delegate.
        /// </summary>
        private readonly OrderActionQueue _orderActionQueue;
        private readonly IOrderNotificationMonitor _orderNotificationMonitor;
        private readonly ITimeManager _timeManager;
        /// <summary>
        /// Next substitute id for transactions received with the id "0". It is decremented after
        /// each use, so the first such transaction gets "-1000", the next "-1001", and the keys
        /// never collide with each other.
        /// </summary>
        private int _newGatewayIdForIncorrectTransactions = -1000;

        /// <summary>
        /// Raised after a reject, a status batch or an account removal touched working orders,
        /// telling holders of a CancelOrdersReport that the report built earlier may be out of
        /// date.
        /// </summary>
        public event Action CancelOrdersReportChanged;
        /// <summary>
        /// Raised for transactions that checkAndGenerateOrderAlerts selects; these come only from
        /// live order events, never from query responses.
        /// </summary>
        public event Action<ITransaction> OrderAlertReceived;
        /// <summary>
        /// Raised with the order, reject code and message, both for orders hit by a gateway
        /// RejectMessage and for every alert transaction passed to onOrderAlertReceived.
        /// </summary>
        public event Action<OrderRejectInfo> OrderRejected;
        #endregion

        #region public properties
        /// <summary>
        /// Event is raised when some new transaction appeared in the system.
        /// </summary>
        public event Action<ITransaction> TransactionReceived;

        #endregion
        #region Constructor
        /// <summary>
        /// Creates the order manager.
        /// </summary>
        [InjectionConstructor]
        public OrderManagerImpl([Dependency("GatewaySession")] IGatewaySession gatewaySession,
            [Dependency("QueryManager")] IQueryManager queryManager,
            [Dependency("OrderNotificationMonitor")] IOrderNotificationMonitor orderNotificationMonitor,
            [Dependency("TimeManager")] ITimeManager timeManager,
            [Dependency("Logger")] ILogger logger)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(gatewaySession, "gatewaySession");
            QUAREVIAUtils.VerifyArgumentNotNull(queryManager, "queryManager");
            QUAREVIAUtils.VerifyArgumentNotNull(orderNotificationMonitor, "orderNotificationMonitor");
            QUAREVIAUtils.VerifyArgumentNotNull(timeManager, "timeManager");
            QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");
            _gatewaySession = gatewaySession;
            _queryManager = queryManager;
            _orderNotificationMonitor = orderNotificationMonitor;
            _timeManager = timeManager;
            _logger = logger;
            // The queue gets its own SharedTimer bound to the synchronizer context, and it reads
            // the tick count through a lambda rather than a fixed value, so each send is timed
            // against the current tick.
            _orderActionQueue = new OrderActionQueue(new SharedTimer<Guid>(Synchronizer.Context), _logger, _gatewaySession,
                () => Environment.TickCount, Configuration.OrderActionsLimitPerSession, Configuration.OrderActionsLimitPerAccount,
                Configuration.OrderActionsLimitInterval);
            _logger.Debug("OrderManager Instance Created");
        }
        #endregion
        #region public methods
        /// <summary>
        /// Create new collection of orders based on <paramref name="filters"/>, sorted by place time.
        /// </summary>
        /// <param name="filters">filters that will be applied to the collection.</param>
        /// <returns><see cref="IActiveCollection{IOrder}"/></returns>
        public IActiveCollection<IOrder> GetOrderBizCollection(IFilter<IOrder> filters)
        {
            // The collection is given the dictionary's value collection, which is a view over
            // _allOrdersByKey; filtering and sorting by place time are left to OrderCollection.
            return new OrderCollection(filters, new OrderSortByPlaceTime(), _allOrdersByKey.Values);
        }

        /// <summary>
        /// Create new collection of orders based on <paramref name="filters"/>.
        /// </summary>
        /// <param name="filters">filters that will be applied to the collection.</param>
        /// <param name="sorts">collection's items sorter.</param>
        /// <returns><see cref="IActiveCollection{IOrder}"/></returns>
        public IActiveCollection<IOrder> GetOrderBizCollection(IFilter<IOrder> filters, ISort<IOrder> sorts)
        {
            return new OrderCollection(filters, sorts, _allOrdersByKey.Values);
        }

        /// <summary>
        /// Create new collection of transactions based on <paramref name="filters"/>, sorted by transaction time ascending.
        /// </summary>
        /// <param name="filters">filters that will be applied to the collection.</param>
        /// <returns><see cref="ITransactionCollection"/></returns>
        public ITransactionCollection GetTransactionBizCollection(IFilter<ITransaction> filters)
        {
            // Same as the order variant, but over transactions and with an ascending sort by
            // transaction time as the default.
            return new TransactionCollection(filters, TransactionByTimeOfTransactionSort.Ascending, _allTransactionsByKey.Values);
        }

        /// <summary>
        /// Create new collection of transactions based on <paramref name="filters"/>.
        /// </summary>
        /// <param name="filters">filters that will be applied to the collection.</param>
        /// <param name="sorts">collection's items sorter.</param>
        /// <returns><see cref="ITransactionCollection"/></returns>
        public ITransactionCollection GetTransactionBizCollection(IFilter<ITransaction> filters, ISort<ITransaction> sorts)
        {
            return new TransactionCollection(filters, sorts, _allTransactionsByKey.Values);
        }

        /// <summary>
        /// creates new CancelOrdersReport
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="fullSymbolName"></param>
        /// <returns></returns>
        public CancelOrdersReport GetCancelOrdersReport(int accountId, string fullSymbolName)
        {
            // The report is built from the orders held at call time for one account and symbol;
            // CancelOrdersReportChanged tells callers when to build a new one.
            return new CancelOrdersReport(_allOrdersByKey.Values, accountId, fullSymbolName);
        }

        /// <summary>
        /// Convert the order to a market order
        /// </summary>
        /// <param name="order">The order to convert</param>
        /// <param name="orderActionOptions"></param>
        /// <remarks>
        /// If a partial quantity of the order has already filled, then the new market order being sent
        /// will only be for the remaining quantity.
        /// </remarks>
        public void ConvertToMarket(IOrder order, OrderActionOptions orderActionOptions = null)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(order, "order");
            // Asking to convert a market order is logged as an error and ignored rather than
            // thrown, so nothing is registered and no cancel is sent.
            if (order.Type == OrderType.Market)
            {
                _logger.Error("Order is already a market order. Order GUID: " + order.GuidFromClient);
                return;
            }
            // Null options fall back to OrderActionOptions.Default. The same object is stored with
            // the pending conversion and reused later for the replacement market order.
            OrderActionOptions options = orderActionOptions ?? OrderActionOptions.Default;
            try
            {
                // Conversion is two-step: cancel now, place a market order once the order reports
                // Cancelled. Registering first subscribes placeMarketOrder to Changed before the
                // cancel is queued, so the handler is in place for whatever state change the
                // cancel produces.
                addWaitingForConversionToMarket(order, options);
                // The cancel targets the order's most recent gateway id and carries the forced
                // execution decision from the options.
                CancelOrderMessage cancelMessage = new CancelOrderMessage(order.GetMostRecentIdFromGateway(), order.GuidFromClient, order.AccountId,
                    _timeManager.GetUtcTime(), new OrderMetrics(CONVERT_TO_MKT_CANCEL_ORDER_METRIC))
                {
                    ForceClientExecutionDecision = options.ForceClientExecutionDecision
                };
                SendOrderAction(cancelMessage);
            }
            catch
            {
                // If building or sending the cancel throws, the pending entry and its handler are
                // removed, so a later state change on this order places no market order; the
                // exception is then rethrown unchanged.
                removeWaitingForConversionToMarket(order);
                throw;
            }
        }

        /// <summary>
        /// Merges an outgoing compound message into the chain tree and stores the result as a root
        /// under its client compound GUID. Any earlier root with that GUID is overwritten, which is
        /// how repeated modify messages for one compound keep a single root.
        /// </summary>
        private void preProcessCompoundOrderMessage(ICompoundOrderMessage compoundMessage, int accountId)
        {
            IOrderChain chainRoot = updateChainByCompoundOrderMessage(compoundMessage.CompoundGuidFromClient, compoundMessage.CompoundOrderIdFromClient,
                compoundMessage.CompoundType, compoundMessage.AllMessages, _allOrderChainRootsByGuid, accountId);
            _allOrderChainRootsByGuid[chainRoot.GuidFromClient] = chainRoot;
        }

        /// <summary>
        /// Recursive merge of a compound message. It finds or creates the CompoundChain in
        /// chainsByGuid, which is the root map at the top level and the parent's child dictionary
        /// when nested, then adds one child per sub-message. The untyped IDictionary lets both
        /// kinds of dictionary be passed.
        /// </summary>
        private IOrderChain updateChainByCompoundOrderMessage(Guid corderGuid, GatewayId coOrderId, CompoundOrderType coOrderType,
            IEnumerable messagesChilds, IDictionary chainsByGuid, int accountId)
        {
            CompoundChain chain = findOrCreateChainItemForParent(corderGuid, coOrderId, coOrderType, chainsByGuid);
            foreach (object childMessage in messagesChilds)
            {
                // The position is the child count before this sub-message is handled, so three new
                // legs become 0, 1 and 2 in message order. A sub-message that adds nothing, such
                // as a GUID of an unknown order or a child already present, leaves the count
                // unchanged, and the next child reuses that position.
                int position = chain.ChildsByGuid.Count;
                // CompoundOrderGuid refers to an order already on the client; it carries no
                // account, so the compound's accountId is used. Items built from outgoing messages
                // are created unaccepted until gateway data confirms them.
                if (childMessage is CompoundOrderGuid)
                {
                    CompoundOrderGuid coorderChildGuid = (CompoundOrderGuid)childMessage;
                    createChainItemForOrder(position, accountId,
                        coorderChildGuid.OrderGuidInClient, false, chain);
                }
                else if (childMessage is PlaceOrderMessage)
                {
                    // A new leg is registered as a local order first, so createChainItemForOrder
                    // can find it in _allOrdersByKey.
                    createOrderAndPlaceItInTheChain(position, childMessage as PlaceOrderMessage, chain);
                }
                else if (childMessage is PlaceCompoundOrderMessage)
                {
                    // A nested compound is merged recursively into this chain's child dictionary.
                    placeSubCompoundOrderMessage(position, childMessage as PlaceCompoundOrderMessage, chain, accountId);
                }
                else if (childMessage is UseWorkingOrder)
                {
                    // An existing working order is linked under its own account, which may differ
                    // from the compound's account.
                    createChainItemForOrder(position, ((UseWorkingOrder)childMessage).AccountID,
                        ((UseWorkingOrder)childMessage).GuidFromClient, false, chain);
                }
                else if (childMessage is UseWorkingCompoundOrder)
                {
                    // An existing compound is moved out of the root map into this chain; if it is
                    // not a root, nothing is added.
                    placeChainItemInCompound(position, ((UseWorkingCompoundOrder)childMessage).CompoundGuidFromClient, chain);
                }
            }
            return chain;
        }

        /// <summary>
        /// Builds the nested compound inside the parent's child dictionary, so an existing nested
        /// item with the same GUID is reused. If that GUID was also registered as a root, it is
        /// taken out of the root map and its orders are re-published, since they now belong to the
        /// larger chain.
        /// </summary>
        private void placeSubCompoundOrderMessage(int position, ICompoundOrderMessage message, CompoundChain parentItem, int accountId)
        {
            IOrderChain newChainItem = updateChainByCompoundOrderMessage(message.CompoundGuidFromClient, message.CompoundOrderIdFromClient,
                message.CompoundType, message.AllMessages, parentItem.ChildsByGuid, accountId);
            newChainItem.Position = position;
            parentItem.AddOrReplace(newChainItem);
            if (_allOrderChainRootsByGuid.ContainsKey(newChainItem.GuidFromClient))
            {
                _allOrderChainRootsByGuid.Remove(newChainItem.GuidFromClient);
                raiseChainOrdersChanged(newChainItem);
            }
        }

        /// <summary>
        /// Registers the leg with fireEvent false, links it into the chain, and only then publishes
        /// every order under the new item. Listeners therefore first see the order with its chain
        /// already attached.
        /// </summary>
        private void createOrderAndPlaceItInTheChain(int position, PlaceOrderMessage message, CompoundChain parentItem)
        {
            OrderKey key = preProcessPlaceOrderMessage(message, false);
            createChainItemForOrder(position, key.AccountId, key.OrderGuid, false, parentItem);
            // The null check covers the case where createChainItemForOrder created no item, or
            // where the stored child is not an IOrderChain.
            IOrderChain chainItem = parentItem.ChildsByGuid[key.OrderGuid] as IOrderChain;
            if (chainItem != null)
            {
                foreach (IOrder child in chainItem.GetAllOrdersList())
                {
                    raiseAllOrdersCollectionChanged(child);
                }
            }
        }

        /// <summary>
        /// Ensures a local order exists for an outgoing place. A new key creates an OrderImpl in
        /// InClientOnly state, stores it, optionally publishes it and starts notification
        /// monitoring. An existing key is left untouched and is not monitored again. The returned
        /// key is the one the order was stored under.
        /// </summary>
        private OrderKey preProcessPlaceOrderMessage(PlaceOrderMessage orderActionMessage, bool fireEvent)
        {
            OrderKey key = new OrderKey(orderActionMessage.OrderGuid, orderActionMessage.AccountId);
            if (!_allOrdersByKey.ContainsKey(key))
            {
                OrderImpl order = new OrderImpl(orderActionMessage);
                order.State = OrderState.InClientOnly;
                _allOrdersByKey.Add(order.UniqueIdentifier, order);
                key = order.UniqueIdentifier;
                if (fireEvent)
                {
                    raiseAllOrdersCollectionChanged(order);
                }
                _orderNotificationMonitor.StartMonitoring(orderActionMessage);
            }
            return key;
        }

        /// <summary>
        /// Central path for every outgoing action, in a fixed order. Local order and chain state
        /// are created before the message is queued, and orders are marked with the action GUID
        /// after it is queued. A place message registers its order; any other message is only
        /// monitored. A compound message additionally updates the chain tree.
        /// </summary>
        public void SendOrderAction(GatewayOrderActionMessage orderActionMessage)
        {
            PlaceOrderMessage placeMessage = orderActionMessage as PlaceOrderMessage;
            if (placeMessage != null)
            {
                OrderKey key = preProcessPlaceOrderMessage(placeMessage, true);
                // Placing an order whose key already has a pending conversion immediately
                // evaluates it through checkPendingConversionToMarket.
                checkPendingConversionToMarket(key);
            }
            else
            {
                // Non-place messages start monitoring here, while place messages start it inside
                // preProcessPlaceOrderMessage, and only on first registration.
                _orderNotificationMonitor.StartMonitoring(orderActionMessage);
            }
            ICompoundOrderMessage compoundMessage = orderActionMessage as ICompoundOrderMessage;
            if (compoundMessage != null)
            {
                preProcessCompoundOrderMessage(compoundMessage, orderActionMessage.AccountId);
            }
            // A bracket-single-leg compound whose list holds exactly one action message is sent as
            // that leg alone. For example, a compound wrapping one PlaceOrderMessage queues only
            // the PlaceOrderMessage. The local chain was already built from the compound, and
            // action tracking below still uses the compound message.
            IList subMessages = compoundMessage == null ? null : compoundMessage.AllMessages as IList;
            if (subMessages != null && compoundMessage.CompoundType == CompoundOrderType.BracketSingleLegOrder && subMessages.Count == 1
                && subMessages[0] is GatewayOrderActionMessage)
            {
                _orderActionQueue.Send(subMessages[0] as GatewayOrderActionMessage);
            }
            else
            {
                _orderActionQueue.Send(orderActionMessage);
            }
            // Runs for every message type despite its name. A plain place marks the order
            // registered above, because OrderGuid and AccountId give the same key.
            postProcessNotPlaceOrderMessage(orderActionMessage);
        }

        /// <summary>
        /// Find order biz object by unique key.
        /// </summary>
        /// <param name="orderKey">uniq key that consists from parsed guid from gateway and account id.</param>
        /// <returns>order biz object or null.</returns>
        public IOrder GetOrderBiz(OrderKey orderKey)
        {
            IOrder order;
            // TryGetValue leaves order null for a missing key, so callers get null rather than an
            // exception.
            _allOrdersByKey.TryGetValue(orderKey, out order);
            return order;
        }

        /// <summary>
        /// Compound messages mark each of their legs, cancel-all and activate-all mark every stored
        /// order that matches their filters, and any other message marks the single order named by
        /// its OrderGuid and AccountId.
        /// </summary>
        private void postProcessNotPlaceOrderMessage(GatewayOrderActionMessage orderActionMessage)
        {
            if (orderActionMessage is ModifyCompoundOrderMessage)
            {
                ModifyCompoundOrderMessage modifyCompoundMessage = (ModifyCompoundOrderMessage)orderActionMessage;
                startActionForCompoundOrderMessage(modifyCompoundMessage.AllMessages, modifyCompoundMessage.ActionGuid);
            }
            else if (orderActionMessage is PlaceCompoundOrderMessage)
            {
                PlaceCompoundOrderMessage placeCompoundMessage = (PlaceCompoundOrderMessage)orderActionMessage;
                startActionForCompoundOrderMessage(placeCompoundMessage.AllMessages, placeCompoundMessage.ActionGuid);
            }
            else if (orderActionMessage is CancelAllOrdersMessage)
            {
                CancelAllOrdersMessage cancelAllMessage = (CancelAllOrdersMessage)orderActionMessage;
                startActionForGroupOrderMessage(cancelAllMessage.Filters, cancelAllMessage.ActionGuid);
            }
            else if (orderActionMessage is ActivateAllMessage)
            {
                ActivateAllMessage activateAllMessage = (ActivateAllMessage)orderActionMessage;
                startActionForGroupOrderMessage(activateAllMessage.Filters, activateAllMessage.ActionGuid);
            }
            else
            {
                startAction(orderActionMessage.OrderGuid, orderActionMessage.ActionGuid, orderActionMessage.AccountId);
            }
        }

        /// <summary>
        /// Scans every stored order: each one whose MatchFilters accepts the filter array records
        /// the action GUID and is re-published. Orders that do not match are left as they are.
        /// </summary>
        private void startActionForGroupOrderMessage(DataAccess.Gateway.Protocol.OrderAction.AllOrdersFilter[] filters, Guid orderActionGuid)
        {
            foreach (IOrderInternal order in _allOrdersByKey.Values)
            {
                if (order.MatchFilters(filters))
                {
                    order.StartAction(orderActionGuid);
                    raiseAllOrdersCollectionChanged(order);
                }
            }
        }

        /// <summary>
        /// Walks compound legs recursively. A working order is marked with the outer action GUID,
        /// while a nested compound is walked with its own ActionGuid.
        /// </summary>
        private void startActionForCompoundOrderMessage(IEnumerable legs, Guid orderActionGuid)
        {
            foreach (object leg in legs)
            {
                if (leg is UseWorkingOrder)
                {
                    UseWorkingOrder compoundLeg = (UseWorkingOrder)leg;
                    startAction(compoundLeg.GuidFromClient, orderActionGuid, compoundLeg.AccountID);
                }
                else if (leg is PlaceCompoundOrderMessage)
                {
                    PlaceCompoundOrderMessage compoundLeg = (PlaceCompoundOrderMessage)leg;
                    startActionForCompoundOrderMessage(compoundLeg.AllMessages, compoundLeg.ActionGuid);
                }
                else if (leg is PlaceOrderMessage)
                {
                    PlaceOrderMessage compoundLeg = (PlaceOrderMessage)leg;
                    startAction(compoundLeg.ActionGuid, orderActionGuid, compoundLeg.AccountId);
                }
            }
        }

        /// <summary>
        /// Interface for getting the bracket orders controller
        /// </summary>
        public IBracketOrdersController IBrackets
        {
            get
            {
                // Null until Start creates the controller.
                return _bracketOrdersController;
            }
        }

        /// <summary>
        /// Check if an order is waiting to be converted to a market order
        /// </summary>
        /// <param name="orderKey">The order key</param>
        /// <returns>Whether the order needs to be converted</returns>
        public bool WaitConvertToMarket(OrderKey orderKey)
        {
            // True from ConvertToMarket until placeMarketOrder finishes, the order is rejected or
            // removed, or a sign-off drops an order no longer known.
            return _toBeConvertedToMarket.ContainsKey(orderKey);
        }

        /// <summary>
        /// A repeated request for the same order is ignored, so the handler is not attached twice
        /// and the options from the first request are the ones used.
        /// </summary>
        private void addWaitingForConversionToMarket(IOrder order, OrderActionOptions orderActionOptions)
        {
            if (!_toBeConvertedToMarket.ContainsKey(order.UniqueIdentifier))
            {
                _toBeConvertedToMarket.Add(order.UniqueIdentifier, orderActionOptions);
                order.Changed += placeMarketOrder;
            }
        }

        /// <summary>
        /// Does nothing when the order has no pending conversion; otherwise it detaches the handler
        /// and drops the stored options together.
        /// </summary>
        private void removeWaitingForConversionToMarket(IOrder order)
        {
            if (_toBeConvertedToMarket.ContainsKey(order.UniqueIdentifier))
            {
                order.Changed -= placeMarketOrder;
                _toBeConvertedToMarket.Remove(order.UniqueIdentifier);
            }
        }

        /// <summary>
        /// Runs before orders are wiped on connect, reconnect or stop. It detaches the handler from
        /// order objects about to be discarded but keeps the entries of still-known orders, so the
        /// conversion resumes when gateway data recreates them. Entries whose order is already gone
        /// are dropped. Keys are collected first and removed in a second loop, because a Dictionary
        /// cannot be changed while it is being enumerated.
        /// </summary>
        private void signOffForConvertingToMarket()
        {
            List<OrderKey> orderKeysToRemove = new List<OrderKey>();
            foreach (KeyValuePair<OrderKey, OrderActionOptions> orderWithActionOptions in _toBeConvertedToMarket)
            {
                OrderKey orderKey = orderWithActionOptions.Key;
                IOrder order;
                if (_allOrdersByKey.TryGetValue(orderKey, out order))
                {
                    order.Changed -= placeMarketOrder;
                }
                else
                {
                    orderKeysToRemove.Add(orderKey);
                }
            }
            foreach (var toRemove in orderKeysToRemove)
            {
                _toBeConvertedToMarket.Remove(toRemove);
            }
        }

        /// <summary>
        /// Resumes a conversion for a key that has just become known. It attaches the handler and
        /// then evaluates at once, because the order may already be Cancelled or final by the time
        /// it is seen.
        /// </summary>
        private void checkPendingConversionToMarket(OrderKey key)
        {
            IOrder order;
            if (_toBeConvertedToMarket.ContainsKey(key) && _allOrdersByKey.TryGetValue(key, out order))
            {
                order.Changed += placeMarketOrder;
                placeMarketOrder(order);
            }
        }

        /// <summary>
        /// Changed handler that completes a conversion. On Cancelled it drops the pending state and
        /// places a market order for the unfilled remainder. On busted, expired, filled or rejected
        /// states it only drops the pending state. Any other state keeps waiting for the next
        /// change.
        /// </summary>
        private void placeMarketOrder(IOrder order)
        {
            if (order == null)
            {
                return;
            }

            if (order.State == OrderState.Cancelled)
            {
                OrderActionOptions orderActionOptions;
                // The options are read before removal, because removeWaitingForConversionToMarket
                // deletes them; without an entry, the defaults are used.
                OrderActionOptions options = _toBeConvertedToMarket.TryGetValue(order.UniqueIdentifier, out orderActionOptions)
                    ? orderActionOptions
                    : OrderActionOptions.Default;
                // Pending state is removed before anything is sent, so a further Changed event on
                // this order finds no handler and cannot place a second market order.
                removeWaitingForConversionToMarket(order);
                // Remaining quantity: an order of size 10 with 4 filled gives a market order for
                // 6. A fully filled order gives 0, and nothing is placed.
                int size = order.Size - order.CurrentFillSize;
                if (size > 0)
                {
                    PlaceOrderMessage placeMessage = new PlaceOrderMessage(order.AccountId, order.Symbol, size,
                        order.Side, false, false, new OrderMetrics(CONVERT_TO_MARKET_PLACE_ORDER_METRIC), _timeManager.GetUtcTime());
                    // The replacement is a Day market order; DateTime.MinValue is passed as the
                    // time argument.
                    placeMessage.NewMarketOrder(OrderDuration.Day, DateTime.MinValue);
                    if (!string.IsNullOrEmpty(order.Comment))
                    {
                        placeMessage.SetOrderComment(order.Comment);
                    }
                    if (order.SpeculationType != null)
                    {
                        placeMessage.SpeculationType = order.SpeculationType.Value;
                    }
                    placeMessage.ForceClientExecutionDecision = options.ForceClientExecutionDecision;
                    // Tells the bracket controller that the new action GUID takes over from the
                    // cancelled order's client GUID.
                    _bracketOrdersController.ConvertToMarket(placeMessage.ActionGuid, order.GuidFromClient);
                    IOrder bracketedOrder = null;
                    if (order.OrderChain != null)
                    {
                        // If the cancelled order sat in a chain, the first order in the root's
                        // tree that still allows chain changes is chosen as an anchor, so the
                        // market order joins the group instead of standing alone.
                        bracketedOrder = order.OrderChain.Root.GetAllOrdersList().FirstOrDefault(child => child.CanOrderChainBeChanged);
                    }
                    if (bracketedOrder != null)
                    {
                        // The anchor is looked up under the new message's account, because this
                        // overload takes the account from the first place message.
                        PlaceCompoundOrder(CompoundOrderType.OrderCancelsOrder, bracketedOrder.GuidFromClient, new PlaceOrderMessage[]{ placeMessage }, options);
                    }
                    else
                    {
                        SendOrderAction(placeMessage);
                    }
                }
            }
            else if (order.State == OrderState.Busted || order.State == OrderState.Expired || order.State == OrderState.Filled ||
                order.State == OrderState.RejectedByFCM || order.State == OrderState.RejectedByGateway)
            {
                // Final states end the conversion without placing anything.
                removeWaitingForConversionToMarket(order);
            }
        }

        /// <summary>
        /// Handles a gateway reject. The tracker records whether working orders were touched, and
        /// the report-changed event fires only in that case.
        /// </summary>
        private void processRejectMessage(RejectMessage message)
        {
            OrderStatusChangeTracker tracker = new OrderStatusChangeTracker();
            findAllRejectedOrders(message, tracker);
            if (tracker.AreWorkingOrdersAffected && CancelOrdersReportChanged != null)
            {
                CancelOrdersReportChanged();
            }
        }

        /// <summary>
        /// Every order whose RejectAction accepts the action GUID is treated as rejected: its
        /// pending conversion is dropped, and for rejected place or modify-compound actions the
        /// unconfirmed items of its chain are pruned. When the message carries a valid original id,
        /// the scan stops right after the order whose most recent gateway id equals it. Dictionary
        /// enumeration order is not defined, so which orders precede it is not defined either.
        /// </summary>
        private void findAllRejectedOrders(RejectMessage message, OrderStatusChangeTracker tracker)
        {
            foreach (IOrderInternal order in _allOrdersByKey.Values)
            {
                if (order.RejectAction(message.OrderActionGuid))
                {
                    removeWaitingForConversionToMarket(order);
                    if (message.OrderActionType == OrderActionType.PlaceOrder || message.OrderActionType == OrderActionType.ModifyCompoundOrder)
                    {
                        if (order.OrderChain != null)
                        {
                            rejectInClientStateChainItems(order.OrderChain.Root);
                        }
                    }
                    // Checked after RejectAction, so the tracker sees the rejected status.
                    tracker.CheckOrderStatus(order);
                    onOrderRejected(order, message.RejectCode, message.MessageBody);
                    raiseAllOrdersCollectionChanged(order);
                }
                if (message.OriginalClientOrderId.IsValid && order.GetMostRecentIdFromGateway() == message.OriginalClientOrderId)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Bracket controller callback. Orders not yet stored are added, every order in the chain
        /// is re-published, the root order is re-published if found, and the chain is registered as
        /// a root if absent. The root is looked up with the last order's account; for a chain with
        /// no orders accountId stays Int32.MinValue, so no root is found.
        /// </summary>
        private void processBracketOrderChanged(IOrderChain bracketOrderChain)
        {
            int accountId = Int32.MinValue;
            foreach (IOrder order in bracketOrderChain.GetAllOrdersList())
            {
                accountId = order.AccountId;
                if (!_allOrdersByKey.ContainsKey(order.UniqueIdentifier))
                {
                    _allOrdersByKey.Add(order.UniqueIdentifier, order);
                }
                raiseAllOrdersCollectionChanged(order);
            }
            IOrder rootOrder;
            if (bracketOrderChain.Root != null && _allOrdersByKey.TryGetValue(new OrderKey(bracketOrderChain.Root.GuidFromClient, accountId), out rootOrder))
            {
                raiseAllOrdersCollectionChanged(rootOrder);
            }

            if (!_allOrderChainRootsByGuid.ContainsKey(bracketOrderChain.GuidFromClient))
            {
                _allOrderChainRootsByGuid.Add(bracketOrderChain.GuidFromClient, bracketOrderChain);
            }
        }

        private void processOrderQueryResponse(GatewayOrderStatus[] orders)
        {
            // Query responses set isOrderUpdateFromQueryResponse, which changes how orders and
            // transactions apply data and suppresses alerts and linked-reject pruning.
            applyOrderStatus(orders, null, true);
        }

        private void processOrderEvent(GatewayOrderStatus[] orders, GatewayTrailingPrice[] trailingPrices)
        {
            // Live order events carry trailing prices as well as statuses.
            applyOrderStatus(orders, trailingPrices, false);
        }

        /// <summary>
        /// applies order status data comes from gateway
        /// </summary>
        /// <param name="orders"></param>
        /// <param name="trailingPrices"></param>
        /// <param name="isOrderUpdateFromQueryResponse"></param>
        internal void applyOrderStatus(GatewayOrderStatus[] orders, GatewayTrailingPrice[] trailingPrices, bool isOrderUpdateFromQueryResponse)
        {
            // When both arrays are null or empty, a null notification goes to the order
            // collections and nothing else runs; the bracket controller is not called in that
            // case.
            if (orders.IsNullOrEmpty() && trailingPrices.IsNullOrEmpty())
            {
                raiseAllOrdersCollectionChanged(null);
                return;
            }

            // The algorithm id map is updated before any order applies the statuses.
            _algorithmIdEngine.UpdateMap(orders);
            // The tracker collects the order statuses seen during this batch to decide whether
            // working orders were affected.
            OrderStatusChangeTracker tracker = new OrderStatusChangeTracker();
            updateGatewayOrders(isOrderUpdateFromQueryResponse, orders, tracker);
            IList<IOrder> bracketOrders = null;
            if (!orders.IsNullOrEmpty())
            {
                // Distinct keys in order of first appearance, each mapped to its stored order.
                // Three statuses for one order give a single entry. updateGatewayOrders has just
                // stored every key, so each lookup finds an order.
                bracketOrders = orders.Select(orderStatus => new OrderKey(orderStatus.GuidFromClient, orderStatus.AccountID)).Distinct().
                    Select(orderKey => GetOrderBiz(orderKey)).ToList();
            }
            // Receives null when the batch held only trailing prices.
            _bracketOrdersController.UpdateBracketOrders(bracketOrders);
            _bracketOrdersController.UpdateSecondLegPrice(trailingPrices);
            updateTrailingOrders(trailingPrices);
            if (tracker.AreWorkingOrdersAffected && CancelOrdersReportChanged != null)
            {
                CancelOrdersReportChanged();
            }
        }

        /// <summary>
        /// After a reconnect has cleared all maps, the chains still listed by the bracket
        /// controller are re-registered along with their orders.
        /// </summary>
        private void restoreBracketOrder()
        {
            foreach (IOrderChain bracketOrder in _bracketOrdersController.BracketOrderChainCollection)
            {
                processBracketOrderChanged(bracketOrder);
            }
        }

        private void updateTrailingOrders(GatewayTrailingPrice[] trailingPrices)
        {
            // Trailing prices are applied only to orders already known; unknown keys are skipped
            // without logging.
            if (trailingPrices.IsNullOrEmpty())
            {
                return;
            }
            foreach (GatewayTrailingPrice trailingPrice in trailingPrices)
            {
                OrderKey key = new OrderKey(trailingPrice.GuidFromClient, trailingPrice.AccountID);
                IOrder order;
                if (_allOrdersByKey.TryGetValue(key, out order))
                {
                    IOrderInternal orderInternal = order as IOrderInternal;
                    if (orderInternal != null)
                    {
                        orderInternal.ApplyOrder(trailingPrice);
                        raiseAllOrdersCollectionChanged(orderInternal);
                    }
                }
            }
        }

        /// <summary>
        /// For each status, an existing order applies it, and ApplyOrder's result decides whether
        /// an event is raised. An unknown key creates a new order from the status and checks for a
        /// pending conversion. The tracker is checked before and after applying, so it sees both
        /// the old and the new status. Compound data then rebuilds the chain, and transactions come
        /// last.
        /// </summary>
        private void updateGatewayOrders(bool isOrderUpdateFromQueryResponse, GatewayOrderStatus[] orders, OrderStatusChangeTracker tracker)
        {
            if (orders.IsNullOrEmpty())
            {
                return;
            }
            foreach (GatewayOrderStatus gatewayOrder in orders)
            {
                OrderKey key = new OrderKey(gatewayOrder.GuidFromClient, gatewayOrder.AccountID);
                bool raiseEvent = true;
                IOrderInternal order;
                IOrder irder;
                if (_allOrdersByKey.TryGetValue(key, out irder))
                {
                    order = irder as IOrderInternal;
                    tracker.CheckOrderStatus(order);
                    if (order != null)
                    {
                        raiseEvent = order.ApplyOrder(gatewayOrder, isOrderUpdateFromQueryResponse);
                        tracker.CheckOrderStatus(order);
                    }
                }
                else
                {
                    order = new OrderImpl(gatewayOrder);
                    _allOrdersByKey.Add(order.UniqueIdentifier, order);
                    checkPendingConversionToMarket(order.UniqueIdentifier);
                    tracker.CheckOrderStatus(order);
                }
                if (gatewayOrder.CompoundOrder != null)
                {
                    // The whole compound tree is rebuilt from gateway data and always stored as a
                    // root at position 0, replacing any entry with the same GUID.
                    IOrderChain chainRoot = buildCompoundChain(gatewayOrder.CompoundOrder, gatewayOrder.AccountID, _allOrderChainRootsByGuid);
                    chainRoot.Position = 0;
                    _allOrderChainRootsByGuid[chainRoot.GuidFromClient] = chainRoot;
                }
                // Transactions are applied after the order and its chain, so a linked-change
                // reject can prune the chain that was just updated.
                updateTransactions(gatewayOrder, order, isOrderUpdateFromQueryResponse);
                if (raiseEvent)
                {
                    raiseAllOrdersCollectionChanged(order);
                }
            }
        }

        /// <summary>
        /// Same merge as the message-based version, but driven by gateway data. Positions come from
        /// the OrdersByPosition keys rather than from the child count, and order children are
        /// marked accepted because the gateway reports them.
        /// </summary>
        private IOrderChain buildCompoundChain(GatewayCompoundOrder compoundOrderData, int accountId, IDictionary compoundDataByGuid)
        {
            CompoundChain chain = findOrCreateChainItemForParent(compoundOrderData.CompoundOrderGuid,
                compoundOrderData.CompoundOrderid, compoundOrderData.CompoundType, compoundDataByGuid);
            var ordersByPosition = compoundOrderData.OrdersByPosition;
            foreach (DictionaryEntry entry in ordersByPosition)
            {
                if (entry.Value is GatewayGuid)
                {
                    GatewayGuid gatewayGuid = (GatewayGuid)entry.Value;
                    if (gatewayGuid.GuidType == GatewayGuidType.Order)
                    {
                        createChainItemForOrder((int)entry.Key, accountId, gatewayGuid.GuidFromClient, true, chain);
                    }
                    else
                    {
                        // Any GUID not typed as an order is treated as an existing compound, moved
                        // from the root map into this chain.
                        placeChainItemInCompound((int)entry.Key, gatewayGuid.GuidFromClient, chain);
                    }
                }
                else if (entry.Value is GatewayCompoundOrder)
                {
                    // A compound carried inline is built recursively inside this chain.
                    createChainItemForNewCompound(entry, accountId, chain);
                }
            }
            return chain;
        }

        /// <summary>
        /// Same as placeSubCompoundOrderMessage but for gateway data: the nested item takes its
        /// position from the entry key, and an earlier root registration with that GUID is removed
        /// and its orders re-published.
        /// </summary>
        private void createChainItemForNewCompound(DictionaryEntry entry, int accountId, CompoundChain parentChain)
        {
            IOrderChain newItem = buildCompoundChain(entry.Value as GatewayCompoundOrder, accountId, parentChain.ChildsByGuid);
            newItem.Position = (int)entry.Key;
            parentChain.AddOrReplace(newItem);
            if (_allOrderChainRootsByGuid.ContainsKey(newItem.GuidFromClient))
            {
                _allOrderChainRootsByGuid.Remove(newItem.GuidFromClient);
                raiseChainOrdersChanged(newItem);
            }
        }

        /// <summary>
        /// Links a known order into the parent chain; an unknown order is ignored silently. An
        /// existing child item is reused and marked accepted when the gateway confirmed it;
        /// otherwise a new item is added. The order's OrderChain is reassigned only when the item
        /// or its position changed or the order points elsewhere.
        /// </summary>
        private void createChainItemForOrder(int position, int accountId, Guid orderGuid, bool isChainAccepted, CompoundChain parentChain)
        {
            OrderKey key = new OrderKey(orderGuid, accountId);
            IOrder order;
            if (_allOrdersByKey.TryGetValue(key, out order))
            {
                bool isValueChanged = false;
                OrderChainItem existingItem;
                if (parentChain.ChildsByGuid.Contains(orderGuid))
                {
                    existingItem = (OrderChainItem)parentChain.ChildsByGuid[orderGuid];
                    if (isChainAccepted)
                    {
                        existingItem.SetAccepted();
                    }
                }
                else
                {
                    existingItem = new OrderChainItem(order, isChainAccepted);
                    parentChain.AddOrReplace(existingItem);
                    isValueChanged = true;
                }
                if (existingItem.Position != position)
                {
                    existingItem.Position = position;
                    isValueChanged = true;
                }
                // A new item or a moved position forces the assignment even if Equals reports the
                // same chain.
                if (!existingItem.Equals(order.OrderChain) || isValueChanged)
                {
                    order.OrderChain = existingItem;
                }
            }
        }

        /// <summary>
        /// Moves a root compound into the parent at the given position and re-publishes its orders.
        /// A GUID that is not a root, whether unknown or already nested, changes nothing.
        /// </summary>
        private void placeChainItemInCompound(int position, Guid gwguid, IOrderChain parentChain)
        {
            IOrderChain rootChain;
            CompoundChain chainItem = _allOrderChainRootsByGuid.TryGetValue(gwguid, out rootChain) ? rootChain as CompoundChain : null;
            if (chainItem != null)
            {
                _allOrderChainRootsByGuid.Remove(gwguid);
                chainItem.Position = position;
                parentChain.AddOrReplace(chainItem);
                raiseChainOrdersChanged(chainItem);
            }
        }

        /// <summary>
        /// Assigning each order's unchanged OrderChain runs the order's setter again before the
        /// order is re-published to the collections.
        /// </summary>
        private void raiseChainOrdersChanged(IOrderChain chainItem)
        {
            foreach (IOrder order in chainItem.GetAllOrdersList())
            {
                IOrderChain chain = order.OrderChain;
                order.OrderChain = chain;
                raiseAllOrdersCollectionChanged(order);
            }
        }

        /// <summary>
        /// Lookup order: the given dictionary first, then the root map, then a new chain. A valid
        /// gateway compound id is recorded on reuse and used on creation. For example, a chain
        /// built from an outgoing message has no id until a gateway status arrives with a valid
        /// one, which SetCompoundId then fills in.
        /// </summary>
        private CompoundChain findOrCreateChainItemForParent(Guid compoundOrderGuid, GatewayId coOrderId, CompoundOrderType compoundType,
            IDictionary compoundDataByGuid)
        {
            CompoundChain parentChain;
            if (compoundDataByGuid.Contains(compoundOrderGuid))
            {
                parentChain = (CompoundChain)compoundDataByGuid[compoundOrderGuid];
                if (coOrderId.IsValid)
                {
                    parentChain.SetCompoundId(coOrderId);
                }
            }
            else
            {
                IOrderChain existingOrderChainRoot;
                if (_allOrderChainRootsByGuid.TryGetValue(compoundOrderGuid, out existingOrderChainRoot))
                {
                    parentChain = (CompoundChain)existingOrderChainRoot;
                    if (coOrderId.IsValid)
                    {
                        parentChain.SetCompoundId(coOrderId);
                    }
                }
                else
                {
                    if (coOrderId.IsValid)
                    {
                        parentChain = new CompoundChain(convertCompoundOrderType(compoundType), coOrderId, compoundOrderGuid);
                    }
                    else
                    {
                        parentChain = new CompoundChain(compoundOrderGuid, convertCompoundOrderType(compoundType));
                    }
                }
            }
            return parentChain;
        }

        /// <summary>
        /// Types not listed, such as BracketSingleLegOrder, map to CompoundItemType.Order.
        /// </summary>
        private static CompoundItemType convertCompoundOrderType(CompoundOrderType comppoundOrderType)
        {
            CompoundItemType chainItemType = CompoundItemType.Order;
            switch (comppoundOrderType)
            {
                case CompoundOrderType.OrderCancelsOrder:
                    chainItemType = CompoundItemType.OCOCompound;
                    break;
                case CompoundOrderType.OrderPlacesOrder:
                    chainItemType = CompoundItemType.OPOCompound;
                    break;
                case CompoundOrderType.Batch:
                    chainItemType = CompoundItemType.BatchCompound;
                    break;
                case CompoundOrderType.Spread:
                    chainItemType = CompoundItemType.SpreadCompound;
                    break;
            }
            return chainItemType;
        }

        private void raiseAllOrdersCollectionChanged(IOrder affectedOrder)
        {
            // Every order notification goes through this static bridge; applyOrderStatus passes
            // null when a status event carried no data.
            BizCollectionBridge<IOrder>.ProcessAllBaseCollectionChanged(affectedOrder);
        }

        /// <summary>
        /// Each gateway transaction either updates the stored one or becomes a new TransactionImpl
        /// indexed by key and reference. Reference links are then applied, linked-change rejects
        /// prune the chain, live events may raise alerts, and the transaction is published.
        /// </summary>
        private void updateTransactions(GatewayOrderStatus gwOrderStatus, IOrder parentOrder, bool isOrderUpdateFromQueryResponse)
        {
            foreach (GatewayTransaction gatewayTransaction in gwOrderStatus.Transactions)
            {
                TransactionKey key = new TransactionKey(gatewayTransaction.TransactionID, gwOrderStatus.AccountID);
                ITransaction transaction;
                // apply transaction to IOrder
                if (_allTransactionsByKey.TryGetValue(key, out transaction))
                {
                    ((ITransactionInternal)transaction).ApplyTransaction(gatewayTransaction, parentOrder);
                }
                else
                {
                    transaction = new TransactionImpl(gatewayTransaction, parentOrder, isOrderUpdateFromQueryResponse);
                    // Transaction id "0" is replaced with the next negative substitute. Without
                    // it, a second "0" transaction for the account would hit Dictionary.Add on an
                    // existing key, which throws.
                    if (String.CompareOrdinal(gatewayTransaction.TransactionID.ToString(), "0") == 0)
                    {
                        _logger.Warn(string.Format(@"Transaction with 0 transactionID has been recieved for order with orderID {0} Set new transactionID ({1}) for this transaction"
                            , parentOrder.OriginalIdFromGateway, _newGatewayIdForIncorrectTransactions));
                        GatewayId newTransactionID = _newGatewayIdForIncorrectTransactions.ToString(CultureInfo.InvariantCulture);
                        _newGatewayIdForIncorrectTransactions--;
                        key = new TransactionKey(newTransactionID, gwOrderStatus.AccountID);
                        ((ITransactionInternal)transaction).SetNewTransactionKey(key);
                    }
                    // The substitute key is always new, and an original key reaches here only
                    // after TryGetValue missed it, so Add does not find a duplicate.
                    _allTransactionsByKey.Add(key, transaction);
                    if (transaction.ReferenceTransactionId.IsValid)
                    {
                        TransactionKey refKey = new TransactionKey(transaction.ReferenceTransactionId, gwOrderStatus.AccountID);
                        // The first transaction stored for a referenced key wins; later ones with
                        // the same reference are not indexed.
                        if (!_transactionsByReferencedKey.ContainsKey(refKey))
                        {
                            _transactionsByReferencedKey.Add(refKey, transaction);
                        }
                    }
                }
                // Runs for both new and updated transactions, so reference links are refreshed on
                // every update.
                ReferencedTransactionsHelper.ApplyTransactionByReferenceTransactionId(_allTransactionsByKey, _transactionsByReferencedKey, transaction);
                // A linked change the gateway rejected removes the unconfirmed items of the chain;
                // query responses never prune.
                if (transaction.Type == OrderTransactionType.LinkedChangeRejected && parentOrder.OrderChain != null && !isOrderUpdateFromQueryResponse)
                {
                    rejectInClientStateChainItems(parentOrder.OrderChain.Root);
                }
                if (!isOrderUpdateFromQueryResponse)
                {
                    checkAndGenerateOrderAlerts(transaction);
                }
                raiseAllTransactionCollectionChanged(transaction);
            }
        }

        /// <summary>
        /// Post-order prune: children are handled before their parent. Unconfirmed children are
        /// removed and destroyed. Confirmed rootable children of an unconfirmed parent are
        /// detached, set to position 0 and promoted to roots. For example, an unconfirmed OCO
        /// holding a confirmed rootable order and a new leg loses both; the leg is destroyed and
        /// the order becomes its own root. Removals are batched because ChildCollection is being
        /// enumerated.
        /// </summary>
        private void rejectInClientStateChainItems(IOrderChain chainItem)
        {
            List<IOrderChain> itemsForRemove = new List<IOrderChain>();
            List<IOrderChain> itemsForDestruction = new List<IOrderChain>();
            foreach (IOrderChain child in chainItem.ChildCollection)
            {
                rejectInClientStateChainItems(child);
                if (child.State == CompoundItemState.InClient)
                {
                    itemsForRemove.Add(child);
                    itemsForDestruction.Add(child);
                }
                else if (chainItem.State == CompoundItemState.InClient && child.CanBeRoot)
                {
                    child.Parent = null;
                    child.Position = 0;
                    _allOrderChainRootsByGuid[child.GuidFromClient] = child;
                    itemsForRemove.Add(child);
                }
            }
            if (itemsForRemove.Count > 0)
            {
                chainItem.RemoveChilds(itemsForRemove.ToArray());
            }
            // Items are destroyed only after the parent has dropped them.
            foreach (IOrderChain chain in itemsForDestruction)
            {
                chain.DestroyItem();
            }
            // An unconfirmed rootable item is removed from the root map, so it does not remain
            // registered after its children were pruned.
            if (chainItem.State == CompoundItemState.InClient && chainItem.CanBeRoot && _allOrderChainRootsByGuid.ContainsKey(chainItem.GuidFromClient))
            {
                _allOrderChainRootsByGuid.Remove(chainItem.GuidFromClient);
            }
        }

        private void raiseAllTransactionCollectionChanged(ITransaction affectedTransaction)
        {
            // Collections are updated before TransactionReceived subscribers run, so subscribers
            // see the transaction already listed.
            BizCollectionBridge<ITransaction>.ProcessAllBaseCollectionChanged(affectedTransaction);
            Action<ITransaction> handler = TransactionReceived;
            if (handler != null)
            {
                handler(affectedTransaction);
            }
        }

        private void checkAndGenerateOrderAlerts(ITransaction transaction)
        {
            // Transactions of synthetic-order legs raise alerts only when
            // Configuration.DisplayLegOfExceptionOrders is set.
            bool legOfSinDisplayCheck = (!transaction.Order.IsLegOfSyntheticOrder || Configuration.DisplayLegOfExceptionOrders);
            // Rejects, timeouts, expiries, busted or cancelled fills and linked-change rejects
            // always qualify. A modified fill qualifies only if its price or size changed, for
            // example a fill moved from 5 to 6 lots.
            if (((transaction.Type == OrderTransactionType.RejectedByGateway ||
                transaction.Type == OrderTransactionType.InTransitTimeout ||
                transaction.Type == OrderTransactionType.RejectedByFCM ||
                transaction.Type == OrderTransactionType.Expired ||
                transaction.Type == OrderTransactionType.ModifyRejected ||
                transaction.Type == OrderTransactionType.CancelRejected ||
                transaction.Type == OrderTransactionType.DisconnectedLiffeDisconnect ||
                transaction.Type == OrderTransactionType.FillBusted ||
                transaction.Type == OrderTransactionType.FillCancelled ||
                transaction.Type == OrderTransactionType.LinkedChangeRejected ||
                (transaction.Type == OrderTransactionType.FillModified &&
                 (transaction.PreviousFillPrice != transaction.FillPrice || transaction.PreviousFillSize != transaction.FillSize))))
                 && legOfSinDisplayCheck)
            {
                onOrderAlertReceived(transaction);
            }
        }

        /// <summary>
        /// Records an action start for one order and re-publishes it; an unknown key or an order
        /// without IOrderInternal is skipped.
        /// </summary>
        private void startAction(Guid orderGuid, Guid actionGuid, int accountId)
        {
            OrderKey key = new OrderKey(orderGuid, accountId);
            IOrder order;
            if (_allOrdersByKey.TryGetValue(key, out order))
            {
                IOrderInternal orderInternal = order as IOrderInternal;
                if (orderInternal != null)
                {
                    orderInternal.StartAction(actionGuid);
                    raiseAllOrdersCollectionChanged(orderInternal);
                }
            }
        }

        private void onOrderAlertReceived(ITransaction transaction)
        {
            Action<ITransaction> handlerOfOrderAlertReceived = OrderAlertReceived;
            if (handlerOfOrderAlertReceived != null)
            {
                handlerOfOrderAlertReceived(transaction);
            }
            // Every alert also raises OrderRejected, so its subscribers receive expiries and
            // busted fills as well as rejects.
            onOrderRejected(transaction.Order, transaction.RejectCode, transaction.Message);
        }

        private void onOrderRejected(IOrder order, int rejectCode, string rejectMessage)
        {
            // A transaction without an order is logged, and OrderRejected is not raised.
            if (order == null)
            {
                _logger.Error("Order must be specified");
                return;
            }
            Action<OrderRejectInfo> handlerOfOrderRejected = OrderRejected;
            if (handlerOfOrderRejected != null)
            {
                handlerOfOrderRejected(new OrderRejectInfo(order, rejectCode, rejectMessage));
            }
        }

        /// <summary>
        /// Place the given orders into a compound chain, or add them to the chain one of them already belongs to
        /// </summary>
        /// <param name="compoundType">The type of compound to use to associate the orders</param>
        /// <param name="orders">The orders to bind together using <paramref name="compoundType"/></param>
        /// <param name="orderActionOptions"></param>
        /// <returns>Whether the request to place has successfully passed the validation (returns false if there is any problem)</returns>
        public bool PlaceCompoundOrder(CompoundOrderType compoundType, IOrder[] orders, OrderActionOptions orderActionOptions = null)
        {
            // Null options fall back to OrderActionOptions.Default for the compound message.
            OrderActionOptions options = orderActionOptions ?? OrderActionOptions.Default;
            IOrder order;
            try
            {
                // Orders already in a chain must share one parent. If they do not, the helper
                // throws ArgumentException, which becomes false here.
                order = getOrderInChain(orders);
            }
            catch (ArgumentException)
            {
                return false;
            }
            // An existing chain that does not allow changes rejects the whole request before any
            // state is touched.
            if (order != null && !order.CanOrderChainBeChanged)
            {
                return false;
            }
            // Orders not yet in a chain move to the modify-chain state before the message is sent.
            foreach (IOrderInternal internalOrder in orders)
            {
                if (internalOrder.OrderChain == null)
                {
                    internalOrder.UpdateStateModifyChain();
                }
            }
            // Without a chained order, a new compound of all orders is placed; otherwise a modify
            // of the existing parent is sent, which adds only the unchained orders.
            GatewayOrderActionMessage messageData = order == null ? getPlaceCompoundOrderMessage(compoundType, orders, options) :
                getModifyCompoundOrderMessage(compoundType, order, orders, options);
            SendOrderAction(messageData);
            return true;
        }

        /// <summary>
        /// Place the existing order and new orders into a brackets or OCO/OPO chain
        /// </summary>
        /// <param name="compoundType">The type of compound to use to associate the orders</param>
        /// <param name="existingOrderId">The GUID of existing order which should be a part of compound group</param>
        /// <param name="placeOrders">The new orders to bind together with existing order using <paramref name="compoundType"/></param>
        /// <param name="orderActionOptions"></param>
        /// <returns>Whether the request to place has successfully passed the validation (returns false if there is any problem)</returns>
        public bool PlaceCompoundOrder(CompoundOrderType compoundType, Guid existingOrderId, PlaceOrderMessage[] placeOrders,
            OrderActionOptions orderActionOptions = null)
        {
            OrderActionOptions options = orderActionOptions ?? OrderActionOptions.Default;
            GatewayOrderActionMessage messageData;
            if (!existingOrderId.Equals(Guid.Empty))
            {
                // The existing order is looked up under the first place message's account, so at
                // least one place message is needed when an existing GUID is given.
                OrderKey key = new OrderKey(existingOrderId, placeOrders[0].AccountId);
                IOrder foundOrder;
                IOrderInternal existingOrder = _allOrdersByKey.TryGetValue(key, out foundOrder) ? foundOrder as IOrderInternal : null;
                if (existingOrder == null)
                {
                    return false;
                }
                // An unchained existing order becomes the first leg of a new compound with the new
                // orders; a chained one must allow changes, and its parent compound is modified
                // instead.
                if (existingOrder.OrderChain == null)
                {
                    existingOrder.UpdateStateModifyChain();
                    messageData = getPlaceCompoundOrderMessage(compoundType, existingOrder, placeOrders, options);
                }
                else
                {
                    if (!existingOrder.CanOrderChainBeChanged) { return false; }
                    messageData = getModifyCompoundOrderMessage(compoundType, key, placeOrders, options);
                }
            }
            else
            {
                // An empty GUID places a compound made only of the new orders.
                messageData = getPlaceCompoundOrderMessage(compoundType, null, placeOrders, options);
            }
            SendOrderAction(messageData);
            return true;
        }

        /// <summary>
        /// Cancels orders that can expire for the specified accounts.
        /// </summary>
        /// <param name="accountIds">Account identifiers for which expirable orders should be cancelled.</param>
        /// <param name="orderActionOptions"></param>
        public void CancelOrdersThatCanExpire(List<int> accountIds, OrderActionOptions orderActionOptions = null)
        {
            // A null or empty account list sends nothing.
            if (accountIds.IsNullOrEmpty())
            {
                return;
            }
            OrderActionOptions options = orderActionOptions ?? OrderActionOptions.Default;
            // One gateway filter per account id, all built with the same fixed arguments.
            DataAccess.Gateway.Protocol.OrderAction.AllOrdersFilter[] filters = accountIds.Select(accountId =>
                new DataAccess.Gateway.Protocol.OrderAction.AllOrdersFilter(accountId, false, AllOrderFilterSide.All, null,
                AllOrderFilterWhich.All, true)).ToArray();
            // The cancel-all carries empty metrics. Because it goes through SendOrderAction, every
            // stored order matching the filters is marked with its action GUID.
            CancelAllOrdersMessage message = new CancelAllOrdersMessage(filters, _timeManager.GetUtcTime(), OrderMetrics.Empty)
            {
                ForceClientExecutionDecision = options.ForceClientExecutionDecision
            };
            SendOrderAction(message);
        }

        /// <summary>
        /// Returns the first order that has a chain, or null if none does. It throws when two
        /// chained orders have parents with different GUIDs. A chained order is expected to have a
        /// non-null Parent.
        /// </summary>
        private static IOrder getOrderInChain(IEnumerable<IOrder> orders)
        {
            IOrder chainOrder = null;
            foreach (IOrder order in orders)
            {
                if (order.OrderChain != null)
                {
                    if (chainOrder == null)
                    {
                        chainOrder = order;
                    }
                    else if (chainOrder.OrderChain.Parent.GuidFromClient != order.OrderChain.Parent.GuidFromClient)
                    {
                        throw new ArgumentException("Orders in list reference more than one order.", "orders");
                    }
                }
            }
            return chainOrder;
        }

        private static GatewayOrderActionMessage getPlaceCompoundOrderMessage(CompoundOrderType compoundType, IOrder[] orders,
            OrderActionOptions orderActionOptions)
        {
            // If orders are from only one account, then message.AccountId = orders[0].AccountId
            // In other case message.AccountId = Int32.MinValue
            int accountId = Int32.MinValue;

            // An empty array leaves the account at Int32.MinValue.
            IOrder firstOrder = orders.FirstOrDefault();
            if (firstOrder != null)
            {
                accountId = firstOrder.AccountId;
            }

            PlaceCompoundOrderMessage message = new PlaceCompoundOrderMessage(compoundType, accountId)
            {
                AlgorithmId = orderActionOptions.AlgorithmId,
                MifidIIAlgorithmId = orderActionOptions.MifidIIAlgorithmId,
                ManualOrder = orderActionOptions.ManualOrder,
                ForceClientExecutionDecision = orderActionOptions.ForceClientExecutionDecision
            };
            foreach (IOrder order in orders)
            {
                // Each order joins by its most recent gateway id and its client GUID.
                message.AddUseWorkingOrder(new UseWorkingOrder(order.AccountId, order.GetMostRecentIdFromGateway(), order.GuidFromClient));
            }
            return message;
        }

        private static GatewayOrderActionMessage getPlaceCompoundOrderMessage(CompoundOrderType compoundType, IOrder initialOrder,
            PlaceOrderMessage[] placeOrders, OrderActionOptions options)
        {
            int accountId = Int32.MinValue;
            // The existing order's account wins; otherwise the first place message's account is
            // used, and Int32.MinValue is used when there are none.
            if (initialOrder != null)
            {
                accountId = initialOrder.AccountId;
            }
            else
            {
                // Order can be placed for several accounts simultaneously, in this case Int32.MinValue will be used as accountId
                // This will mean that user want to place OCO/OPO compound group is several accounts
                var firstPlaceOrderMessage = placeOrders.FirstOrDefault();
                if (firstPlaceOrderMessage != null)
                {
                    accountId = firstPlaceOrderMessage.AccountId;
                }
            }
            PlaceCompoundOrderMessage message = new PlaceCompoundOrderMessage(compoundType, accountId)
                {
                    AlgorithmId = options.AlgorithmId,
                    MifidIIAlgorithmId = options.MifidIIAlgorithmId,
                    ManualOrder = options.ManualOrder,
                    ForceClientExecutionDecision = options.ForceClientExecutionDecision
                };
            // The existing order is added before the new legs, so when
            // updateChainByCompoundOrderMessage merges the message, the existing order is the
            // first child added and gets position 0.
            if (initialOrder != null)
            {
                message.AddUseWorkingOrder(new UseWorkingOrder(initialOrder.AccountId, initialOrder.GetMostRecentIdFromGateway(), initialOrder.GuidFromClient));
            }
            foreach (PlaceOrderMessage placeMessage in placeOrders)
            {
                message.AddPlaceOrderMessage(placeMessage);
            }
            return message;
        }

        /// <summary>
        /// Targets the parent compound of orderInChain with its gateway compound id. Only orders
        /// without a chain are added, so existing members are not sent again.
        /// </summary>
        private static GatewayOrderActionMessage getModifyCompoundOrderMessage(CompoundOrderType compoundType, IOrder orderInChain,
            IEnumerable<IOrder> orders, OrderActionOptions options)
        {
            IOrderChain chainItem = orderInChain.OrderChain.Parent;
            ModifyCompoundOrderMessage message = new ModifyCompoundOrderMessage(compoundType, chainItem.GuidFromClient, chainItem.CompoundIdFromGW, orderInChain.AccountId)
                {
                    AlgorithmId = options.AlgorithmId,
                    MifidIIAlgorithmId = options.MifidIIAlgorithmId,
                    ManualOrder = options.ManualOrder,
                    ForceClientExecutionDecision = options.ForceClientExecutionDecision
                };
            foreach (IOrder order in orders)
            {
                if (order.OrderChain == null)
                {
                    message.AddUseWorkingOrder(new UseWorkingOrder(order.AccountId, order.GetMostRecentIdFromGateway(), order.GuidFromClient));
                }
            }
            return message;
        }

        private GatewayOrderActionMessage getModifyCompoundOrderMessage(CompoundOrderType compoundType, OrderKey initialOrderKey,
            IEnumerable<PlaceOrderMessage> placeOrders, OrderActionOptions options)
        {
            // The indexer throws KeyNotFoundException for a missing key; the only caller has
            // already found the order under this key.
            IOrder initialOrder = _allOrdersByKey[initialOrderKey];
            IOrderChain chainItem = initialOrder.OrderChain.Parent;
            ModifyCompoundOrderMessage message = new ModifyCompoundOrderMessage(compoundType, chainItem.GuidFromClient, chainItem.CompoundIdFromGW, initialOrder.AccountId)
                {
                    AlgorithmId = options.AlgorithmId,
                    MifidIIAlgorithmId = options.MifidIIAlgorithmId,
                    ManualOrder = options.ManualOrder,
                    ForceClientExecutionDecision = options.ForceClientExecutionDecision
                };
            foreach (PlaceOrderMessage placeMessage in placeOrders)
            {
                message.AddPlaceOrderMessage(placeMessage);
            }
            return message;
        }
        #endregion
        #region IRunnableComponent Members
        /// <summary>
        /// Start the component
        /// </summary>
        public void Start()
        {
            // Gateway and query subscriptions come first, then the algorithm id engine and the
            // bracket controller are created; status handling and market conversion depend on
            // both.
            _gatewaySession.OrderEvent += processOrderEvent;
            _gatewaySession.RejectMessage += processRejectMessage;
            _gatewaySession.ConnectStarted += processGatewaySessionConnectStarted;
            _gatewaySession.StateChanged += processGatewaySessionStateChanged;
            _queryManager.OrderQueryResponseArrived += processOrderQueryResponse;

            _algorithmIdEngine = new AlgorithmIdEngine();
            _bracketOrdersController = new BracketOrderControllerImpl(_algorithmIdEngine);
            _bracketOrdersController.BracketOrderChanged += processBracketOrderChanged;
        }

        /// <summary>
        /// Stop the component
        /// </summary>
        public void Stop()
        {
            // Unsubscribes from everything Start subscribed to, then drops orders, transactions
            // and chains; the bracket controller instance is kept.
            _logger.Debug("OrderManager unsubscribing from events.");
            _gatewaySession.OrderEvent -= processOrderEvent;
            _gatewaySession.RejectMessage -= processRejectMessage;
            _gatewaySession.ConnectStarted -= processGatewaySessionConnectStarted;
            _gatewaySession.StateChanged -= processGatewaySessionStateChanged;
            _queryManager.OrderQueryResponseArrived -= processOrderQueryResponse;
            _bracketOrdersController.BracketOrderChanged -= processBracketOrderChanged;
            clearInternalData();
        }
        #endregion
        #region Reconnection routine
        private void processGatewaySessionStateChanged(object sender, StateChangedEventArgs stateChangedEventArgs)
        {
            // Only the Connected state triggers a rebuild; other states are ignored here.
            if (stateChangedEventArgs.State == LogicalSessionStates.Connected)
            {
                reconnect();
            }
        }

        private void processGatewaySessionConnectStarted()
        {
            // A connect attempt wipes orders, transactions and chain roots, after signing off
            // pending conversions.
            clearInternalData();
        }

        /// <summary>
        /// Does nothing if the session does not report a connection. Otherwise it clears more than
        /// clearInternalData, including the reference index, the query cache and every business
        /// collection, then restores the bracket chains. The maps refill as order events and query
        /// responses reach the subscribed handlers.
        /// </summary>
        private void reconnect()
        {
            if (!_gatewaySession.IsConnected)
            {
                return;
            }
            signOffForConvertingToMarket();
            _allOrdersByKey.Clear();
            _allOrderChainRootsByGuid.Clear();
            _allTransactionsByKey.Clear();
            _transactionsByReferencedKey.Clear();
            _queryManager.ClearCache();
            BizCollectionBridge<IOrder>.ClearAllBizBaseCollections();
            BizCollectionBridge<ITransaction>.ClearAllBizBaseCollections(false);
            restoreBracketOrder();
        }

        private void clearInternalData()
        {
            // Pending conversions are signed off first, while the order objects are still
            // reachable to detach their handlers.
            signOffForConvertingToMarket();
            _allOrdersByKey.Clear();
            _allTransactionsByKey.Clear();
            _allOrderChainRootsByGuid.Clear();
        }
        #endregion
        #region EnvironmentChange

        /// <summary>
        /// This method will be called by the <see cref="EnvironmentChangeDispatcher"/> with full set of aggregated environment info received from server.
        /// </summary>
        /// <param name="environmentChangeMask">Mask for environment change</param>
        /// <param name="accountIdentifiersList">Account identifiers</param>
        public void ProcessAggregatedEnvironmentChangeEvent(EnvironmentChangeMask environmentChangeMask, List<int> accountIdentifiersList)
        {
            // nothing to do here at this moment
        }

        /// <summary>
        /// This method will be called by the <see cref="EnvironmentChangeDispatcher"/>
        /// if the environment statement has been received.
        /// </summary>
        /// <param name="statementExData"></param>
        /// <param name="orders"></param>
        public void ProcessStatementEvent(StatementExData statementExData, HashSet<string> orders)
        {
            // Removes orders of the statement's account whose first gateway transaction precedes
            // the cutoff, unless their gateway id is in the given set, along with their
            // transactions. The removed orders are listed in one log line.
            StringBuilder log = new StringBuilder();
            log.AppendFormat("As a result of Statement event for account={0} following orders were removed: ", statementExData.AccountId);
            removeOrdersAndRelatedTransactions(order => orderMatchesToFilter(order, statementExData, orders), log);
            _logger.Info(log.ToString());
        }

        /// <summary>
        /// This method will be called by the <see cref="EnvironmentChangeDispatcher"/> 
        /// if CurrentDayCurrency event has been received. 
        /// </summary>
        /// <param name="fcm"></param>
        public void ProcessCurrentDayCurrencyEvent(int fcm)
        {
            // nothing to do here at this moment
        }

        /// <summary>
        /// This method will be called by the <see cref="EnvironmentChangeDispatcher"/> 
        /// if AccountAuthorizationChange event has been received. 
        /// </summary>
        public void ProcessAccountAuthorization(AccountAuthorizationData accountAuthData)
        {
            // For each removed account, its orders and transactions are dropped and its query
            // cache is cleared; the report-changed event fires once after all accounts have been
            // handled.
            foreach (AccountData removedAccount in accountAuthData.RemovedAcccounts)
            {
                int removedAccountId = removedAccount.AccountID;
                StringBuilder log = new StringBuilder();
                log.AppendFormat("Authorization to the account = {0} has been removed. Following orders were removed: ", removedAccountId);
                removeOrdersAndRelatedTransactions(order => (order.AccountId == removedAccountId), log);
                _logger.Info(log.ToString());
                _queryManager.ClearCacheForAccount(removedAccount.AccountID);
            }
            if (accountAuthData.RemovedAcccounts.Count > 0 && CancelOrdersReportChanged != null)
            {
                CancelOrdersReportChanged();
            }
        }

        /// <summary>
        /// Two-phase removal. Matching orders are logged, lose any pending conversion, leave all
        /// business collections and unregister their chain root, and their keys are removed from
        /// the dictionary after the scan. Transactions are matched by applying the same filter to
        /// their order, then removed from both transaction maps. Each log entry reads name|gateway
        /// id|guid followed by a comma.
        /// </summary>
        private void removeOrdersAndRelatedTransactions(Func<IOrder, bool> filter, StringBuilder logMessage)
        {
            List<OrderKey> ordersForRemove = new List<OrderKey>();
            // remove orders and store removed Uids in case we need to remove any transactions
            foreach (IOrder order in _allOrdersByKey.Values)
            {
                if (filter(order))
                {
                    logMessage.AppendFormat("{0}|{1}|{2}, ", order.NameFromClient, order.OriginalIdFromGateway, order.GuidFromClient);
                    removeWaitingForConversionToMarket(order);
                    ordersForRemove.Add(order.UniqueIdentifier);
                    BizCollectionBridge<IOrder>.RemoveBizObjectFromAllCollections(order);
                    if (order.OrderChain != null)
                    {
                        // The whole root is unregistered, even though other orders of the chain
                        // that do not match the filter stay in _allOrdersByKey.
                        IOrderChain chainRoot = order.OrderChain.Root;
                        if (_allOrderChainRootsByGuid.ContainsKey(chainRoot.GuidFromClient))
                        {
                            _allOrderChainRootsByGuid.Remove(chainRoot.GuidFromClient);
                        }
                    }
                }
            }
            foreach (OrderKey key in ordersForRemove)
            {
                _allOrdersByKey.Remove(key);
            }
            List<ITransaction> transactionsForRemove = new List<ITransaction>();
            foreach (ITransaction transaction in _allTransactionsByKey.Values)
            {
                // The filter sees the transaction's order object, so transactions of orders
                // already removed above still match.
                if (filter(transaction.Order))
                {
                    transactionsForRemove.Add(transaction);
                    BizCollectionBridge<ITransaction>.RemoveBizObjectFromAllCollections(transaction);
                }
            }
            foreach (ITransaction transaction in transactionsForRemove)
            {
                // The reference-index key is built from ReferenceTransactionId; Dictionary.Remove
                // returns false rather than throwing when the key is absent.
                TransactionKey referencedKey = new TransactionKey(transaction.ReferenceTransactionId,
                    transaction.AccountId);
                _transactionsByReferencedKey.Remove(referencedKey);
                _allTransactionsByKey.Remove(transaction.UniqueIdentifier);
            }
        }

        private static bool orderMatchesToFilter(IOrder order, StatementExData data, HashSet<string> ordersToExclude)
        {
            // All three conditions must hold. For example, an order of the statement's account
            // whose first transaction is before the cutoff and whose gateway id is not in the set
            // is removed; an order whose id is in the set is kept.
            return data.AccountId == order.AccountId &&
                order.FirstTransactionTimeFromGateway < data.CutoffTimestamp &&
                !ordersToExclude.Contains((string)order.OriginalIdFromGateway);
        }
        #endregion
    }
}
