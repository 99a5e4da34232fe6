/*
 * Wraps a gateway transaction message as a transaction object tied to its parent order. Both
 * constructors stamp a local creation time and then hand off to ApplyTransaction, which copies the
 * message's values and the order's account and symbol and rebuilds the leg list; the same method
 * can be called again later to overwrite the state in place. The localized message is worked out
 * lazily on the first read of LocalizedMessage or IsFullyLocalized. ApplyReferencedTransation and
 * SetNewTransactionKey adjust key-related state after construction.
 */
namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
    using System;
    using Core.ComponentFramework;
    using Core.Logger;
    using Core.Utility;
    using DataAccess.DataServer.Price;
    using DataAccess.Gateway;
    using DataAccess.Gateway.Protocol;
    using DataAccess.Resources;
    using Domain.Instruments.TimeManager;
    using Order;
    using BusinessObjects;

    /// <summary>
    /// Mutable apart from the creation time and historical flag: ApplyTransaction and
    /// SetNewTransactionKey replace state in place, so holders of a reference see updates without
    /// getting a new object.
    /// </summary>
    internal sealed class TransactionImpl : ITransactionInternal
    {
        /// <summary>
        /// Set once in the constructor from the time manager, or the system UTC clock as fallback;
        /// ApplyTransaction never touches it, so it records when this object was made locally, not
        /// the gateway's transaction time held in _timeOfTransaction.
        /// </summary>
        private readonly DateTime _timeOfCreation;

        /// <summary>
        /// Replaced on each ApplyTransaction; OrderGuid reads through it live, while account and
        /// symbol are copied out at apply time.
        /// </summary>
        private IOrder _parentOrder;
        private DateTime _timeOfTransaction;
        private TransactionKey _transactionKey;
        private OrderTransactionType _type;
        private GatewayId _referenceTransactionId;
        private int _fillSize;
        private ScaledPrice _fillPrice;
        private int _previousFillSize;
        private ScaledPrice _previousFillPrice;
        private int _previousOrderSize;
        private int _newOrderSize;
        private ScaledPrice _previousStopPrice;
        private ScaledPrice _newStopPrice;
        private ScaledPrice _previousLimitPrice;
        private ScaledPrice _newLimitPrice;
        private ScaledPrice _previousTrailOffset;
        private ScaledPrice _newTrailOffset;
        /// <summary>
        /// Each flag records whether the matching gateway string was non-empty; when false the
        /// order-type field is left as it was and its getter throws instead of returning it.
        /// </summary>
        private bool _hasPreviousOrderType;
        private OrderType _previousOrderType;
        private bool _hasNewOrderType;
        private OrderType _newOrderType;
        private string _message;
        /// <summary>
        /// Null means not yet localized; checkForLocalization fills it and _isFullyLocalized
        /// together.
        /// </summary>
        private string _localizedMessage;
        private bool _isFullyLocalized;
        private int _rejectCode;
        private int _accountId;
        private string _symbol;
        /// <summary>
        /// Keyed by gateway trade ID and kept in leg-number order; recreated on every apply.
        /// </summary>
        private SortingArrayList<ITransactionLeg, GatewayId> _transactionLegBizCollection;
        private readonly bool _isHistorical;

        /// <summary>
        /// Delegates with isHistorical set to false.
        /// </summary>
        public TransactionImpl(GatewayTransaction transaction, IOrder parentOrder)
            : this(transaction, parentOrder, false)
        {
        }

        public TransactionImpl(GatewayTransaction transaction, IOrder parentOrder, bool isHistorical)
        {
            _timeOfCreation = getUtcTimeSafe();
            _isHistorical = isHistorical;

            // Null arguments or an unknown order-type name throw out of here, so construction
            // fails rather than returning an object.
            ApplyTransaction(transaction, parentOrder);
        }

        public GatewayDurationType? OldOrderDuration { get; private set; }
        public GatewayDurationType? NewOrderDuration { get; private set; }

        #region ITransaction Members

        public DateTime TimeOfTransaction { get { return _timeOfTransaction; } }

        public GatewayId TransactionId { get { return _transactionKey.TransactionId; } }

        public OrderTransactionType Type { get { return _type; } }

        public string Message { get { return _message; } }

        public int RejectCode { get { return _rejectCode; } }

        public string LocalizedMessage
        {
            get
            {
                // Localization runs on the first read of either this or IsFullyLocalized and the
                // result is cached; if the resource utility leaves the message null, it runs again
                // on the next read.
                checkForLocalization();
                return _localizedMessage;
            }
        }

        public bool IsFullyLocalized
        {
            get
            {
                checkForLocalization();
                return _isFullyLocalized;
            }
        }

        /// <summary>
        /// Set only by ApplyReferencedTransation; it starts false and ApplyTransaction does not
        /// reset it.
        /// </summary>
        public bool HasReferencedTransaction { get; private set; }

        public DateTime TimeOfCreation { get { return _timeOfCreation; } }

        #endregion

        #region IIdentityProvider<TransactionKey> Members

        /// <summary>
        /// Two keys are equal only when both the transaction ID and the account ID match, so the
        /// same gateway ID under two accounts gives two distinct keys.
        /// </summary>
        public TransactionKey UniqueIdentifier { get { return _transactionKey; } }


        #endregion

        public Guid OrderGuid
        {
            // Read from the parent on every call, unlike AccountId and Symbol, which are copies
            // taken in ApplyTransaction.
            get { return _parentOrder.GuidFromClient; }
        }

        /// <summary>
        /// Gets the parent order.
        /// </summary>
        public IOrder Order
        {
            get { return _parentOrder; }
        }

        public int AccountId { get { return _accountId; } }

        public string Symbol
        {
            get { return _symbol; }
        }

        public GatewayId ReferenceTransactionId { get { return _referenceTransactionId; } }

        public int FillSize { get { return _fillSize; } }
        public ScaledPrice FillPrice { get { return _fillPrice; } }

        public int PreviousFillSize { get { return _previousFillSize; } }
        public ScaledPrice PreviousFillPrice { get { return _previousFillPrice; } }

        public System.Collections.Generic.IEnumerable<ITransactionLeg> TransactionLegs
        {
            // Returns the list itself, not a copy; a later ApplyTransaction swaps in a new list,
            // so an enumerable obtained earlier keeps the old legs.
            get { return _transactionLegBizCollection; }
        }

        public bool IsManual { get; private set; }

        public SpeculationType? SpeculationType { get; private set; }

        public int PreviousOrderSize { get { return _previousOrderSize; } }
        public int NewOrderSize { get { return _newOrderSize; } }

        public ScaledPrice PreviousStopPrice { get { return _previousStopPrice; } }
        public ScaledPrice NewStopPrice { get { return _newStopPrice; } }

        public ScaledPrice PreviousLimitPrice { get { return _previousLimitPrice; } }
        public ScaledPrice NewLimitPrice { get { return _newLimitPrice; } }

        public ScaledPrice PreviouseTrailOffset { get { return _previousTrailOffset; } }
        public ScaledPrice NewTrailOffset { get { return _newTrailOffset; } }


        public bool HasPreviousOrderType { get { return _hasPreviousOrderType; } }
        public OrderType PreviousOrderType
        {
            get
            {
                // When the gateway sent no previous type the field holds a default or earlier
                // value, so the getter throws InvalidOperationException rather than return it.
                if (!HasPreviousOrderType)
                {
                    throw new InvalidOperationException("PreviousOrderType is n/a");
                }

                return _previousOrderType;
            }
        }

        public bool HasNewOrderType { get { return _hasNewOrderType; } }
        public OrderType NewOrderType
        {
            get
            {
                if (!HasNewOrderType)
                {
                    throw new InvalidOperationException("NewOrderType is n/a");
                }

                return _newOrderType;
            }
        }

        public bool IsHistorical
        {
            get { return _isHistorical; }
        }

        /// <summary>
        /// Apply a new transaction to update the transaction.
        /// </summary>
        /// <param name="gatewayTransaction">The other transaction must have the same identifier to apply or this method throws an exception.</param>
        /// <param name="parentOrder"></param>
        public void ApplyTransaction(GatewayTransaction gatewayTransaction, IOrder parentOrder)
        {
            // Both arguments are checked before any field is written, so a null argument leaves
            // the existing state untouched.
            if (gatewayTransaction == null)
            {
                throw new ArgumentNullException("gatewayTransaction", "Trying to apply a null transaction to a TransactionBiz");
            }

            if (parentOrder == null)
            {
                throw new ArgumentNullException("parentOrder", "Null parentOrder in ApplyTransaction");
            }

            _parentOrder = parentOrder;
            // The account half of the key comes from the parent order, not the message; for
            // example transaction ID 7 applied with an order for account 12 gives the key (7, 12).
            _transactionKey = new TransactionKey(gatewayTransaction.TransactionID, parentOrder.AccountId);
            // When is the gateway's own time, kept apart from the local creation stamp.
            _timeOfTransaction = gatewayTransaction.When;
            _type = gatewayTransaction.Type;
            _referenceTransactionId = gatewayTransaction.ReferenceTransactionID;
            _fillSize = gatewayTransaction.FillSize;
            _fillPrice = gatewayTransaction.FillPrice;
            _previousFillSize = gatewayTransaction.PreviousFillSize;
            _previousFillPrice = gatewayTransaction.PreviousFillPrice;
            _previousOrderSize = gatewayTransaction.PreviousOrderSize;
            _newOrderSize = gatewayTransaction.NewOrderSize;

            _previousStopPrice = gatewayTransaction.PreviousStopPrice;
            _newStopPrice = gatewayTransaction.NewStopPrice;

            _previousLimitPrice = gatewayTransaction.PreviousLimitPrice;
            _newLimitPrice = gatewayTransaction.NewLimitPrice;

            _previousTrailOffset = gatewayTransaction.PreviousTrailOffset;
            _newTrailOffset = gatewayTransaction.NewTrailOffset;

            // A null or empty string clears the flag; otherwise Enum.Parse matches the text to an
            // OrderType member name or numeric value, case-sensitively, and throws
            // ArgumentException on an unknown name, after the fields above have already been
            // overwritten.
            _hasPreviousOrderType = !String.IsNullOrEmpty(gatewayTransaction.PreviousOrderType);
            if (_hasPreviousOrderType)
            {
                _previousOrderType = (OrderType)Enum.Parse(typeof(OrderType), gatewayTransaction.PreviousOrderType);
            }

            _hasNewOrderType = !String.IsNullOrEmpty(gatewayTransaction.NewOrderType);
            if (_hasNewOrderType)
            {
                _newOrderType = (OrderType)Enum.Parse(typeof(OrderType), gatewayTransaction.NewOrderType);
            }

            OldOrderDuration = gatewayTransaction.OldOrderDuration;
            NewOrderDuration = gatewayTransaction.NewOrderDuration;

            _message = gatewayTransaction.Message;
            _rejectCode = gatewayTransaction.RejectCode;
            // Account and symbol are copied from the order as it stands at this apply; the account
            // and symbol transaction filters read these copies.
            _accountId = parentOrder.AccountId;
            _symbol = parentOrder.Symbol;

            // A fresh list each time means legs from an earlier apply are dropped rather than
            // merged; with null Trades the list is simply empty.
            _transactionLegBizCollection = new SortingArrayList<ITransactionLeg, GatewayId>(TransactionLegByLegNumberSort.Instance);
            if (gatewayTransaction.Trades != null)
            {
                foreach (GatewayTrade trade in gatewayTransaction.Trades)
                {
                    // Each trade becomes one leg keyed by its gateway trade ID.
                    _transactionLegBizCollection.Add(new TransactionLegImpl(trade), trade.GWTradeID);
                }
            }

            AlgorithmDescription = gatewayTransaction.AlgorithmDescription;
            AlgorithmId = gatewayTransaction.AlgorithmId;
            IsManual = gatewayTransaction.IsManual;
            SpeculationType = gatewayTransaction.SpeculationType;
        }

        internal string AlgorithmDescription { get; private set; }
        internal string AlgorithmId { get; private set; }

        /// <summary>
        /// This can be set early on and then later a full transaction can be applied.
        /// This is because a non-fill transaction can reference the fill transaction.
        /// </summary>
        /// <param name="transactionKey">Referenced transaction's key.</param>
        public void ApplyReferencedTransation(TransactionKey transactionKey)
        {
            // Compares the given key with this transaction's own key and stores the result, so the
            // flag is true only for a matching key and each call overwrites the previous answer.
            HasReferencedTransaction = _transactionKey.Equals(transactionKey);
        }

        /// <remarks>Transactions are generally immutable, but there are are a few occasions where
        /// we simply don't know the id that the server and we use that can be better represented 
        /// as 0 than whatever random id we generated for the transaction. This method exists
        /// soley to support attaching the id to a transaction where the message does not have
        /// one.</remarks>
        public void SetNewTransactionKey(TransactionKey newTransactionKey)
        {
            // Replaces the whole key, so TransactionId and UniqueIdentifier change with it, while
            // the AccountId property keeps the value copied from the parent order.
            _transactionKey = newTransactionKey;
        }

        private void checkForLocalization()
        {
            // Null doubles as the not-yet-done marker, so the utility is called once as long as it
            // returns a non-null message.
            if (_localizedMessage == null)
            {
                // Uses both the raw message and the reject code; the return value says whether the
                // whole text was localized.
                _isFullyLocalized = TransactionMessagesResourceUtility.LocalizeTransactionMessage(_message, _rejectCode,
                    out _localizedMessage);
            }
        }

        private static DateTime getUtcTimeSafe()
        {
            try
            {
                // Prefers the time manager's UTC time; only TimeNotAvailableException is caught,
                // so any other failure from it propagates out of the constructor.
                return ComponentHome<ITimeManager>.GetComponent().GetUtcTime();
            }
            catch (TimeNotAvailableException)
            {
                // Falls back to the machine's UTC clock when the time manager has no time
                // available.
                return DateTime.UtcNow;
            }
        }
    }
}
