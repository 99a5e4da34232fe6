/*
 * Declares the XML shapes of the order actions the client sends (ORDERACTION) and of the order
 * structures reused inside order statuses, all handled by XmlSerializer. A GatewayOrderAction
 * carries algorithm and MiFID tags plus one Item, whose element name (PO, MODIFYORDER, CANCELORDER
 * and so on) follows from the Item's runtime type. A place order holds an account, source,
 * duration, one of four order items, execution instructions and user attributes. Compound orders
 * nest orders through CORDER and ADDORDER, which can hold further PCO elements. Optional enum
 * attributes are written only when their Specified flag is true, and GatewayId fields travel
 * through string Text properties that write nothing for an invalid id.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enums;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    // Order actions (ORDERACTION): place, modify, cancel, activate, set user attributes, compound orders,
    // cancel all and activate all.

    [Serializable]
    public class GatewayOrderAction : GatewayClientToServer.RequestBase
    {
        /// <summary>
        /// Backing fields for the two properties whose setters also raise their Specified flags.
        /// </summary>
        private GatewayAlgorithmIdType _algorithmIdType;
        private GatewayMifidAlgorithmIdType _mifidAlgorithmIdType;

        [XmlAttribute("ttl")]
        public string TimeToLive;

        [XmlAttribute("algoidtype")]
        public GatewayAlgorithmIdType AlgorithmIdType
        {
            get { return _algorithmIdType; }
            // Any assignment, including the enum's zero value, sets AlgorithmIdTypeSpecified, so
            // algoidtype is written once assigned and left out while never assigned; XmlSerializer
            // also goes through this setter on read.
            set
            {
                _algorithmIdType = value;
                AlgorithmIdTypeSpecified = true;
            }
        }

        /// <summary>
        /// A public field, so clearing it after an assignment drops algoidtype from the output
        /// again.
        /// </summary>
        [XmlIgnore]
        public bool AlgorithmIdTypeSpecified;

        [XmlAttribute("algoid")]
        public string AlgorithmId;

        [XmlAttribute("algodesc")]
        public string AlgorithmDescription;

        [XmlAttribute("mifidalgoidtype")]
        public GatewayMifidAlgorithmIdType MifidAlgorithmIdType
        {
            get { return _mifidAlgorithmIdType; }
            // Same pattern as AlgorithmIdType: assigning raises MifidAlgorithmIdTypeSpecified,
            // which controls whether mifidalgoidtype is written.
            set
            {
                _mifidAlgorithmIdType = value;
                MifidAlgorithmIdTypeSpecified = true;
            }
        }

        [XmlIgnore]
        public bool MifidAlgorithmIdTypeSpecified;

        [XmlAttribute("mifidalgoid")]
        public string MifidAlgorithmId;

        [XmlAttribute("manual")]
        public GatewayBoolean ManualOrder;

        [XmlAttribute("forceclientdecision")]
        public GatewayBoolean ForceClientExecutionDecision;

        /// <summary>
        /// Item must hold one of these nine types; XmlSerializer picks the element name from the
        /// runtime type when writing and the type from the element name when reading, and fails on
        /// any other type.
        /// </summary>
        [XmlElement("PO", typeof(GatewayPlaceOrder))]
        [XmlElement("MODIFYORDER", typeof(GatewayModifyOrder))]
        [XmlElement("CANCELORDER", typeof(GatewayCancelOrder))]
        [XmlElement("CANCELALLORDERS", typeof(GatewayCancelAllOrders))]
        [XmlElement("ACTIVATEORDER", typeof(ACTIVATEORDERType))]
        [XmlElement("ACTIVATEALLORDERS", typeof(GatewayActivateAllOrders))]
        [XmlElement("SETUSERATTRIBUTES", typeof(GatewaySetUserAttributes))]
        [XmlElement("PCO", typeof(GatewayPlaceCompoundOrder))]
        [XmlElement("MODCORDER", typeof(MODCORDERType))]
        public object Item;
    }

    /// <summary>
    /// Place order (PO); in an order status it is the order as placed.
    /// </summary>
    [Serializable]
    public class GatewayPlaceOrder
    {
        private GatewayOpenCloseType _openCloseType;

        [XmlElement("ACCTID")]
        public GatewayAccountId AccountId;

        [XmlElement("SRC")]
        public SRCType Source;

        [XmlAttribute("when")]
        public string When;

        [XmlAttribute("poguid")]
        public string PlaceOrderGuid;

        [XmlAttribute("sym")]
        public string FullGatewayName;

        [XmlAttribute("texpr")]
        public string TradingExpression;

        [XmlAttribute("ue_name")]
        public string UserName;

        [XmlAttribute("openclose")]
        public GatewayOpenCloseType OpenCloseType
        {
            get { return _openCloseType; }
            // Assigning, even the zero value, sets OpenCloseTypeSpecified, so openclose is written
            // only after an assignment.
            set
            {
                _openCloseType = value;
                OpenCloseTypeSpecified = true;
            }
        }

        [XmlIgnore]
        public bool OpenCloseTypeSpecified;

        [XmlAttribute("parked")]
        public GatewayBoolean Parked;

        [XmlAttribute("synthetic")]
        public GatewayBoolean Synthetic;

        [XmlAttribute("manual")]
        public GatewayBoolean ManualOrder;

        [XmlAttribute("spectype")]
        public GatewaySpeculationType SpeculationType;

        /// <summary>
        /// Derived rather than stored: spectype is written only when SpeculationType is not None,
        /// and the empty setter ignores what XmlSerializer assigns on read, so the flag still
        /// follows the value read.
        /// </summary>
        [XmlIgnore]
        public bool SpeculationTypeSpecified
        {
            get { return SpeculationType != GatewaySpeculationType.None; }
            set { }
        }

        /// <summary>
        /// True for an order the gateway made for a synthetic order; the client does not show such orders.
        /// </summary>
        [XmlAttribute("synthorder")]
        [System.ComponentModel.DefaultValue(false)]
        public bool IsSyntheticOrder;

        /// <summary>
        /// GatewayUtilities.ConvertDurationFromGWFormat turns this element into
        /// GatewayOrderStatus's Duration and GoodTillDate.
        /// </summary>
        [XmlElement("DURATION")]
        public GatewayDuration Duration;

        /// <summary>
        /// One of four order types; GatewayOrderStatus branches on these same four types and treats
        /// the last as stop-limit.
        /// </summary>
        [XmlElement("MKT", typeof(GatewayMarketOrder))]
        [XmlElement("LMT", typeof(GatewayLimitOrder))]
        [XmlElement("STP", typeof(GatewayStopOrder))]
        [XmlElement("STPLMT", typeof(GatewayStopLimitOrder))]
        public object OrderItem;

        /// <summary>
        /// Repeated EXECINST elements, one per instruction, with no wrapper.
        /// </summary>
        [XmlElement("EXECINST")]
        public GatewayExecutionInstructions[] ExecutionInstructions;

        [XmlElement("UATTRS")]
        public GatewayUserAttributes UserAttributes;

        /// <summary>
        /// Value of a user attribute of the order, null when the order has none.
        /// </summary>
        public string this[string attributeName]
        {
            // Null both when the order has no UATTRS element and when no attribute has that name;
            // a present attribute whose value is null also reads as null.
            get
            {
                GatewayUserAttribute attribute = UserAttributes == null ? null : UserAttributes.Find(attributeName);
                return attribute == null ? null : attribute.Value;
            }
            // Creates UATTRS on first use, removes the first attribute with that name, then
            // appends the new one; setting "comment" twice leaves one "comment" entry with the
            // second value, now last in the list. Assigning null stores an entry with a null value
            // instead of removing it.
            set
            {
                if (UserAttributes == null)
                {
                    UserAttributes = new GatewayUserAttributes();
                }
                UserAttributes.UserAttributesList.Remove(UserAttributes.Find(attributeName));
                UserAttributes.UserAttributesList.Add(new GatewayUserAttribute(attributeName, value));
            }
        }
    }

    /// <summary>
    /// Side and size, common to the order types.
    /// </summary>
    [Serializable]
    public abstract class GatewayOrderItem
    {
        [XmlAttribute("side")]
        public GatewayOrderSide Side;

        /// <summary>
        /// Raw text; GatewayOrderStatus parses it with GatewayUtilities.ConvertIntFromGWFormat.
        /// </summary>
        [XmlAttribute("sz")]
        public string Size;
    }

    [Serializable]
    public class GatewayMarketOrder : GatewayOrderItem
    {
    }

    [Serializable]
    public class GatewayLimitOrder : GatewayOrderItem
    {
        /// <summary>
        /// XmlSerializer writes enum member names as they stand, so NONE, BID, ASK and LAST are the
        /// trailpeg values on the wire.
        /// </summary>
        public enum TrailPeg
        {
            NONE,
            BID,
            ASK,
            LAST,
        }

        private TrailPeg _trailLimitPeg;

        [XmlAttribute("limitprice")]
        public string LimitPrice;

        /// <summary>
        /// Optional; GatewayOrderStatus uses it only when non-empty, otherwise the visible size
        /// equals sz.
        /// </summary>
        [XmlAttribute("visible_sz")]
        public string VisibleSize;

        [XmlAttribute("trailoffset")]
        public string TrailOffset;

        [XmlAttribute("trailpeg")]
        public TrailPeg TrailLimitPeg
        {
            get { return _trailLimitPeg; }
            // Assigning sets TrailLimitPegSpecified, and GatewayOrderStatus reads the peg only
            // while that flag is true.
            set
            {
                _trailLimitPeg = value;
                TrailLimitPegSpecified = true;
            }
        }

        [XmlIgnore]
        public bool TrailLimitPegSpecified;
    }

    [Serializable]
    public class GatewayStopOrder : GatewayOrderItem
    {
        [XmlAttribute("stopprice")]
        public string StopPrice;

        [XmlAttribute("trailoffset")]
        public string TrailOffset;

        /// <summary>
        /// Optional text; GatewayOrderStatus reads an empty or absent value as 0.
        /// </summary>
        [XmlAttribute("triggerqty")]
        public string TriggerQuantity;
    }

    [Serializable]
    public class GatewayStopLimitOrder : GatewayOrderItem
    {
        [XmlAttribute("stopprice")]
        public string StopPrice;

        [XmlAttribute("limitprice")]
        public string LimitPrice;

        [XmlAttribute("trailoffset")]
        public string TrailOffset;

        [XmlAttribute("triggerqty")]
        public string TriggerQuantity;
    }

    [Serializable]
    public class GatewayDuration
    {
        [XmlAttribute("type")]
        public GatewayDurationType Type;

        /// <summary>
        /// Raw goodtill text, null when absent.
        /// </summary>
        [XmlAttribute("goodtill")]
        public string GoodTill;
    }

    /// <summary>
    /// An execution instruction (order modifier) of an order: AON, ICBRG, QT, TRAIL, FUNARI, MIT.
    /// </summary>
    [Serializable]
    public class GatewayExecutionInstructions
    {
        [XmlAttribute("type")]
        public string Type;
    }

    [Serializable]
    public class GatewayUserAttributes
    {
        /// <summary>
        /// Initialized at construction, so a new instance has an empty list rather than null; UA
        /// elements are written directly inside UATTRS.
        /// </summary>
        [XmlElement("UA")]
        public List<GatewayUserAttribute> UserAttributesList = new List<GatewayUserAttribute>();

        /// <summary>
        /// List.Find returns the first attribute whose name matches by ordinal, case-sensitive
        /// equality, or null when none does.
        /// </summary>
        internal GatewayUserAttribute Find(string name)
        {
            return UserAttributesList.Find(attribute => attribute.Name == name);
        }
    }

    [Serializable]
    public class GatewayUserAttribute
    {
        /// <summary>
        /// The name GatewayOrderStatus uses through the indexer to fill its Comment.
        /// </summary>
        public const string OrderCommentAttributeName = "comment";

        [XmlAttribute("name")]
        public string Name;

        [XmlAttribute("value")]
        public string Value;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances while
        /// reading.
        /// </summary>
        public GatewayUserAttribute()
        {
        }

        public GatewayUserAttribute(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }

    /// <summary>
    /// Account, time, order id and order name, common to cancel and modify order.
    /// </summary>
    [Serializable]
    public abstract class GatewayOrderChange
    {
        [XmlElement("ACCTID")]
        public GatewayAccountId AccountId;

        [XmlAttribute("when")]
        public string TimeStamp;

        /// <summary>
        /// Ignored by XmlSerializer; OrderIdText carries it as the orderid attribute.
        /// </summary>
        [XmlIgnore]
        public GatewayId OrderId;

        [XmlAttribute("orderid")]
        public string OrderIdText
        {
            // An invalid id gives null, so no orderid attribute is written; on read the text is
            // converted to a GatewayId.
            get { return OrderId.IsValid ? (string)OrderId : null; }
            set { OrderId = (GatewayId)value; }
        }

        [XmlAttribute("ue_name")]
        public string UserName;
    }

    [Serializable]
    public class GatewayCancelOrder : GatewayOrderChange
    {
        [XmlAttribute("cancelguid")]
        public string CancelGuid;
    }

    [Serializable]
    public class GatewayModifyOrder : GatewayOrderChange
    {
        [XmlAttribute("modguid")]
        public string ModificationGuid;

        [XmlElement("DURATION")]
        public GatewayDuration Duration;

        /// <summary>
        /// Current, filled and new sizes travel as raw strings, each left out when null.
        /// </summary>
        [XmlAttribute("cursz")]
        public string CurrentSize;

        [XmlAttribute("fillsz")]
        public string FilledSize;

        [XmlAttribute("newsz")]
        public string ModifiedSize;

        [XmlAttribute("newvisible_sz")]
        public string ModifiedVisibleSize;

        [XmlAttribute("limitprice")]
        public string LimitPrice;

        [XmlAttribute("stopprice")]
        public string StopPrice;

        [XmlAttribute("trailoffset")]
        public string TrailOffset;
    }

    /// <summary>
    /// Account and gateway id of an order.
    /// </summary>
    [Serializable]
    public abstract class GatewayOrderReference
    {
        /// <summary>
        /// XmlElement without a name uses the member name, so this element is ACCTID and the
        /// lowercase orderid below is the attribute name.
        /// </summary>
        [XmlElement]
        public GatewayAccountId ACCTID;

        [XmlIgnore]
        public GatewayId orderid;

        [XmlAttribute("orderid")]
        public string orderidText
        {
            // Same Text pairing as GatewayOrderChange: an invalid id writes no orderid.
            get { return orderid.IsValid ? (string)orderid : null; }
            set { orderid = (GatewayId)value; }
        }
    }

    [Serializable]
    public class ACTIVATEORDERType : GatewayOrderReference
    {
        /// <summary>
        /// Unnamed XmlAttribute, so the wire names are when and actguid as written.
        /// </summary>
        [XmlAttribute]
        public string when;

        [XmlAttribute]
        public string actguid;
    }

    [Serializable]
    public class GatewaySetUserAttributes
    {
        [XmlElement("ACCTID")]
        public GatewayAccountId AccountId;

        /// <summary>
        /// A plain string here rather than a GatewayId, so no validity check applies before
        /// writing.
        /// </summary>
        [XmlAttribute("orderid")]
        public string OrderId;

        [XmlAttribute("reqguid")]
        public string RequestGuid;

        [XmlElement("UATTRS")]
        public GatewayUserAttributes UserAttributes;
    }

    /// <summary>
    /// Place compound order (PCO): compound type and the orders (CORDER) at their positions.
    /// </summary>
    [Serializable]
    public class GatewayPlaceCompoundOrder
    {
        [XmlAttribute("cotype")]
        public GatewayCompoundOrderType CompoundOrderType;

        [XmlAttribute("pcoguid")]
        public string PlaceCompoundOrderGuid;

        [XmlIgnore]
        public GatewayId CompoundOrderId;

        [XmlAttribute("corderid")]
        public string CompoundOrderIdText
        {
            // An invalid compound id writes no corderid attribute.
            get { return CompoundOrderId.IsValid ? (string)CompoundOrderId : null; }
            set { CompoundOrderId = (GatewayId)value; }
        }

        [XmlAttribute("execpartial")]
        public GatewayBoolean ExecuteOnPartialFill;

        /// <summary>
        /// Repeated CORDER elements; each carries one order choice inherited from ADDORDERType plus
        /// its pos attribute.
        /// </summary>
        [XmlElement("CORDER")]
        public CORDERType[] CompoundOrders;
    }

    [Serializable]
    public class CORDERType : ADDORDERType
    {
        /// <summary>
        /// Position kept as raw text and written under the member name pos.
        /// </summary>
        [XmlAttribute]
        public string pos;
    }

    /// <summary>
    /// Account and gateway id of a compound order.
    /// </summary>
    [Serializable]
    public abstract class GatewayCompoundOrderReference
    {
        [XmlElement]
        public GatewayAccountId ACCTID;

        [XmlIgnore]
        public GatewayId corderid;

        [XmlAttribute("corderid")]
        public string corderidText
        {
            // Invalid ids write no corderid, as with the other Text properties.
            get { return corderid.IsValid ? (string)corderid : null; }
            set { corderid = (GatewayId)value; }
        }
    }

    /// <summary>
    /// Modify compound order: the compound and the orders added to it.
    /// </summary>
    [Serializable]
    public class MODCORDERType : GatewayCompoundOrderReference
    {
        [XmlAttribute]
        public GatewayCompoundOrderType cotype;

        [XmlAttribute]
        public string modcguid;

        /// <summary>
        /// Repeated ADDORDER elements, one per order added.
        /// </summary>
        [XmlElement("ADDORDER")]
        public ADDORDERType[] AddOrders;
    }

    /// <summary>
    /// An order of a compound order: placed, working or referred to by GUID.
    /// </summary>
    [Serializable]
    public class ADDORDERType
    {
        /// <summary>
        /// PCO among the choices lets compound orders nest inside compound orders; UWO and UWCO
        /// refer to working orders by account and id instead of placing new ones.
        /// </summary>
        [XmlElement("PO", typeof(GatewayPlaceOrder))]
        [XmlElement("PCO", typeof(GatewayPlaceCompoundOrder))]
        [XmlElement("UWO", typeof(UWOType))]
        [XmlElement("UWCO", typeof(UWCOType))]
        [XmlElement("CPO", typeof(GatewayCompoundOrderGuid))]
        public object Item;
    }

    /// <summary>
    /// Use working order: an order already working, put into a compound order.
    /// </summary>
    [Serializable]
    public class UWOType : GatewayOrderReference
    {
        [XmlAttribute]
        public string poguid;
    }

    /// <summary>
    /// Use working compound order: a compound order already working, put into a compound order.
    /// </summary>
    [Serializable]
    public class UWCOType : GatewayCompoundOrderReference
    {
        [XmlAttribute]
        public string pcoguid;
    }

    /// <summary>
    /// A compound order referred to by the GUID of its place compound order.
    /// </summary>
    [Serializable]
    public class GatewayCompoundOrderGuid
    {
        /// <summary>
        /// The wire attribute here is poguid.
        /// </summary>
        [XmlAttribute("poguid")]
        public string PlaceOrderGuid;
    }

    /// <summary>
    /// Which orders a cancel all or activate all applies to.
    /// </summary>
    [Serializable]
    public class GatewayOrdersFilter
    {
        /// <summary>
        /// Filter fields are optional; null strings and a null account are left out of the FILTER
        /// element.
        /// </summary>
        [XmlElement("ACCTID")]
        public GatewayAccountId AccountId;

        [XmlAttribute("parked")]
        public GatewayBoolean Parked;

        [XmlAttribute("side")]
        public string Side;

        [XmlAttribute("sym")]
        public string Symbol;

        [XmlAttribute("which")]
        public string Which;

        [XmlAttribute("curday")]
        public GatewayBoolean CurrentDayOnly;
    }

    [Serializable]
    public class GatewayCancelAllOrders
    {
        [XmlAttribute("when")]
        public string TimeStamp;

        [XmlAttribute("cancelguid")]
        public string CancelGuid;

        [XmlAttribute("ue_name")]
        public string UserName;

        /// <summary>
        /// Repeated FILTER elements, one per filter, for both cancel all and activate all.
        /// </summary>
        [XmlElement("FILTER")]
        public GatewayOrdersFilter[] Filters;
    }

    [Serializable]
    public class GatewayActivateAllOrders
    {
        [XmlAttribute("when")]
        public string TimeStamp;

        [XmlAttribute("actguid")]
        public string ActivationGuid;

        [XmlElement("FILTER")]
        public GatewayOrdersFilter[] Filters;
    }
}
