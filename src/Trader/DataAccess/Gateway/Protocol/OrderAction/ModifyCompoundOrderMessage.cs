/*
 * Wraps a request to change an existing compound order on the gateway. The constructor captures
 * the account, compound type, target order id and an optional first list of child entries, and the
 * Add methods append more children. CreateDoc turns everything into a MODCORDERType element
 * through the implicit conversion. That conversion builds a fresh element on every call, so
 * children added later are included the next time a document is created. AllMessages and the
 * conversion both read the same child list in insertion order.
 */
using System;
using System.Collections;

using QUAREVIA.Trader.DataAccess.DataServer.Price;

using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
    public sealed class ModifyCompoundOrderMessage :
        GatewayOrderActionMessage,
        ICompoundOrderMessage
    {
        private readonly GatewayId _compoundOrderId;
        private readonly CompoundOrderType _compoundType;
        private readonly Guid _compoundGuidFromClient;
        /// <summary>
        /// Holds child entries in the order they were added; the conversion emits them at the same
        /// indices, so the first Add becomes AddOrders[0].
        /// </summary>
        private readonly ArrayList _orders = new ArrayList();
        
        /// <summary>
        /// ModifyCompoundOrderMessage constructor.
        /// </summary>
        /// <param name="orderId"></param>
        public ModifyCompoundOrderMessage(
            CompoundOrderType compoundType, 
            Guid compoundGuidFromClient, 
            GatewayId orderId,
            int accountId) : this(compoundType, compoundGuidFromClient, orderId, accountId, null)
        {
        }

        /// <summary>
        /// Modify message with orders to work/place.
        /// </summary>
        /// <param name="compoundType"></param>
        /// <param name="compoundGuidFromClient"></param>
        /// <param name="orderId"></param>
        /// <param name="accountId"></param>
        /// <param name="orders">IUseWorkingOrder, PlaceOrderMessage, PlaceCompoundOrderMessage items.</param>
        public ModifyCompoundOrderMessage(
            CompoundOrderType compoundType, 
            Guid compoundGuidFromClient, 
            GatewayId orderId,
            int accountId,
            object[] orders)
        {
            // The check runs before any field is set, so a failed construction leaves no partial
            // message; for example accountId 0 throws and 1 passes.
            if (accountId <= 0)
            {
                throw new ArgumentException("accountID must be a positive value, is " + accountId,
                    "accountId");
            }

            AccountId = accountId;

            _compoundOrderId = orderId;

            _compoundType = compoundType;
            _compoundGuidFromClient = compoundGuidFromClient;

            // A null array keeps the empty list from the field initializer; a non-null array is
            // copied into a new ArrayList, so later changes to the caller's array do not reach
            // this message.
            if (orders != null)
                _orders = new ArrayList(orders);
        }

        /// <summary>
        /// Creation of MODify Compound Order XML element.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static implicit operator MODCORDERType(ModifyCompoundOrderMessage value)
        {
            MODCORDERType modCOrderXMLElement = new MODCORDERType();
            modCOrderXMLElement.ACCTID = new GatewayAccountId();
            modCOrderXMLElement.ACCTID.Value = value.AccountId.ToString();
            // The compound type goes through CompoundTypeConvertor to become the cotype value, and
            // the message's own ActionGuid, not the client compound GUID, is written as modcguid.
            modCOrderXMLElement.cotype = CompoundTypeConvertor.GetMODCORDERTypeCotype(value._compoundType);
            modCOrderXMLElement.corderid = value._compoundOrderId;
            // The array is sized to the current child count, so with no children the element
            // carries an empty AddOrders array rather than null.
            modCOrderXMLElement.AddOrders = new ADDORDERType[value._orders.Count];
            modCOrderXMLElement.modcguid = value.ActionGuid.ToString();

            for(int i = 0; i < value._orders.Count; i++)
            {
                modCOrderXMLElement.AddOrders[i] = new ADDORDERType();
                // Each child is read through IOrderMessage and its XMLItem is wrapped in its own
                // ADDORDERType, giving one wrapper per child.
                IOrderMessage currentOrder = value._orders[i] as IOrderMessage;
                modCOrderXMLElement.AddOrders[i].Item = currentOrder.XMLItem;
            }

            return modCOrderXMLElement;
        }

        #region ICompoundOrderMessage Members

        /// <summary>
        /// GUID id from client for CompoundOrder.
        /// </summary>
        public Guid CompoundGuidFromClient
        {
            get { return _compoundGuidFromClient; }
        }

        public GatewayId CompoundOrderIdFromClient
        {
            get { return _compoundOrderId; }
        }

        public CompoundOrderType CompoundType
        {
            get { return _compoundType; }
        }

        public IEnumerable AllMessages
        {
            get{ return _orders; }
        }
        #endregion

        /// <summary>
        /// Modifing message of place order message.
        /// </summary>
        public void AddPlaceOrderMessage(PlaceOrderMessage placeMessage)
        {
            _orders.Add(placeMessage);
        }

        public void AddUseWorkingOrder(UseWorkingOrder workingOrder)
        {
            _orders.Add(workingOrder);
        }
        public void AddWorkingCompoundOrder(UseWorkingCompoundOrder workingCompoundOrder)
        {
            _orders.Add(workingCompoundOrder);
        }

        /// <summary>
        /// Modifing message of place compound order message.
        /// </summary>
        public void AddPlaceCompoundOrderMessage(PlaceCompoundOrderMessage compoundOrder)
        {
            _orders.Add(compoundOrder);
        }

        #region GatewayOrderActionMessage Members

        protected override GatewayXmlRoot CreateDoc()
        {
            // Converts to MODCORDERType when the document is created and stores the result as the
            // inherited order-action item before the base CreateDoc runs.
            base.OrderActionItem = (MODCORDERType)this;
            return base.CreateDoc ();
        }
        #endregion
    }
}
