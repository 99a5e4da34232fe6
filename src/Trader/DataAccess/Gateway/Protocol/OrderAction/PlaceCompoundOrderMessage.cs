/*
 * Assembles a new compound order from child entries. The constructor sets the account and compound
 * type, and the Add methods append children in order. The implicit conversion to
 * GatewayPlaceCompoundOrder builds the gateway element once and caches it, and every Add clears
 * that cache so the next conversion includes the new child. Through IOrderMessage.XMLItem a
 * compound can itself be added as a child of another compound, which builds nested hierarchies.
 */
using System;
using System.Collections;
using System.Globalization;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
    public sealed class PlaceCompoundOrderMessage : GatewayOrderActionMessage,
        IOrderMessage,
        ICompoundOrderMessage
    {
        private readonly ArrayList _orders = new ArrayList();

        private GatewayPlaceCompoundOrder _pcoXML;

        public PlaceCompoundOrderMessage(CompoundOrderType compoundType, int accountId)
        {
            this.AccountId = accountId;
            this.CompoundType = compoundType;
            // The compound order id starts as GatewayId.Empty and partial-fill execution as false;
            // both setters are private and assigned only here, so these values never change after
            // the cache is built.
            this.CompoundOrderIdFromClient = GatewayId.Empty;
            this.ExecuteOnPartialFill = false;
        }

        #region operations

        public void AddPlaceOrderMessage(PlaceOrderMessage placeMessage)
        {
            _orders.Add(placeMessage);
            _pcoXML = null;
        }

        public void AddUseWorkingOrder(UseWorkingOrder workingOrder)
        {
            _orders.Add(workingOrder);
            _pcoXML = null;
        }

        public void AddWorkingCompoundOrder(UseWorkingCompoundOrder workingCompoundOrder)
        {
            _orders.Add(workingCompoundOrder);
            _pcoXML = null;
        }

        public void AddPlaceCompoundOrderMessage(PlaceCompoundOrderMessage compoundOrder)
        {
            // A reference comparison rejects adding the message directly to itself.
            if ((object)compoundOrder == (object)this)
                throw new ArgumentException("AddPlaceCompoundOrderMessage provides cycling in hierarchy.", "compoundOrder");
            
            _orders.Add(compoundOrder);
            _pcoXML = null;
        }

        public static implicit operator GatewayPlaceCompoundOrder(
            PlaceCompoundOrderMessage placeCompoundOrderMessage)
        {
            // The element is built only when the cache is empty; a second conversion with no Add
            // in between returns the same instance.
            if (placeCompoundOrderMessage._pcoXML == null)
            {
                placeCompoundOrderMessage._pcoXML = new GatewayPlaceCompoundOrder();
                placeCompoundOrderMessage._pcoXML.CompoundOrderType = CompoundTypeConvertor.GetPCOTypeCotype(placeCompoundOrderMessage.CompoundType);
                placeCompoundOrderMessage._pcoXML.PlaceCompoundOrderGuid = placeCompoundOrderMessage.ActionGuid.ToString();
                placeCompoundOrderMessage._pcoXML.CompoundOrderId = placeCompoundOrderMessage.CompoundOrderIdFromClient;
                placeCompoundOrderMessage._pcoXML.ExecuteOnPartialFill = placeCompoundOrderMessage.ExecuteOnPartialFill.ToGatewayBoolean();
                placeCompoundOrderMessage._pcoXML.CompoundOrders = new CORDERType[placeCompoundOrderMessage._orders.Count];
                int index = 0;
                foreach (IOrderMessage order in placeCompoundOrderMessage._orders)
                {
                    CORDERType compoundOrder = new CORDERType();
                    // pos is the zero-based child index as invariant text, so three children get
                    // "0", "1" and "2" in insertion order.
                    compoundOrder.pos = index.ToString(CultureInfo.InvariantCulture);
                    compoundOrder.Item = order.XMLItem;
                    placeCompoundOrderMessage._pcoXML.CompoundOrders[index] = compoundOrder;
                    index++;
                }
            }

            return placeCompoundOrderMessage._pcoXML; 
        }

        #endregion

        #region GatewayOrderActionMessage Members

        protected override GatewayXmlRoot CreateDoc()
        {
            base.OrderActionItem = (GatewayPlaceCompoundOrder)this;
            return base.CreateDoc();
        }
        #endregion

        #region properties

        public bool ExecuteOnPartialFill { get; private set; }
        public CompoundOrderType CompoundType { get; private set; }
        public Guid CompoundGuidFromClient
        {
            // The client compound GUID is the message's ActionGuid, the same value written as
            // PlaceCompoundOrderGuid.
            get { return this.ActionGuid; }
        }

        public GatewayId CompoundOrderIdFromClient { get; private set; }

        public IEnumerable AllMessages
        {
            get { return _orders; }
        }

        #endregion

        #region IOrderMessage Members

        object IOrderMessage.XMLItem
        {
            // Returning the converted element lets a parent compound embed this one as a child
            // Item.
            get { return (GatewayPlaceCompoundOrder) this; } // cast hint implicit conversion
        }
        #endregion
    }
}
