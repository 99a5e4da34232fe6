/*
 * Declares the XML shapes of an ORDEREVENT from the gateway, as read by XmlSerializer. An event
 * may carry order statuses (OS), trailing price updates (LWORDERMOD), a reject and an
 * acknowledgement. Each order status holds the order as placed (PO, plus PCO for a compound
 * order), a business day range and a list of transaction states, each with its trades. Sizes,
 * prices and times stay as raw attribute strings here, and GatewayOrderStatus converts a
 * GatewayOrderStatusMessage into typed values. Optional enum attributes on a transaction state use
 * Specified flags, so an absent attribute can be told apart from the enum's zero value.
 */
using System;
using System.Xml.Serialization;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enums;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    // Order events (ORDEREVENT): order statuses with their transactions and fills, trailing price changes, rejects.

    [Serializable]
    public class GatewayOrderEvent : GatewayServerToClient.ResponseBase
    {
        /// <summary>
        /// Repeated OS elements, one array item each with no wrapper; null when the event has none.
        /// </summary>
        [XmlElement("OS")]
        public GatewayOrderStatusMessage[] OS;

        /// <summary>
        /// Same repeated layout for LWORDERMOD; each item names its order by orderid and poguid.
        /// </summary>
        [XmlElement("LWORDERMOD")]
        public LWORDERMODType[] LWORDERMOD;

        /// <summary>
        /// REJECT and ACK are single elements and stay null when absent from the event.
        /// </summary>
        [XmlElement("REJECT")]
        public GatewayReject REJECT;

        [XmlElement("ACK")]
        public GatewayOrderActionAck ACK;
    }

    /// <summary>
    /// Acknowledgement of an order action.
    /// </summary>
    [Serializable]
    public class GatewayOrderActionAck
    {
    }

    /// <summary>
    /// Order status (OS): the order as placed, its state, fills and transactions.
    /// </summary>
    [Serializable]
    public class GatewayOrderStatusMessage
    {
        /// <summary>
        /// GatewayOrderStatus reads PlaceOrder and BusinessDayRange without null checks of its own,
        /// after GatewayUtilities.CheckOSStructure has run on the message.
        /// </summary>
        [XmlElement("PO")]
        public GatewayPlaceOrder PlaceOrder;

        /// <summary>
        /// Null for an order outside a compound order; GatewayOrderStatus builds its CompoundOrder
        /// only when this is set.
        /// </summary>
        [XmlElement("PCO")]
        public GatewayPlaceCompoundOrder PlaceCompoundOrder;

        [XmlElement("BDRANGE")]
        public GatewayBusinessDaysRange BusinessDayRange;

        /// <summary>
        /// Null when no TS element is present; GatewayOrderStatus turns that into an empty array.
        /// </summary>
        [XmlElement("TS")]
        public GatewayTransactionState[] Transactions;

        [XmlAttribute("orderid")]
        public string OrderId;

        /// <summary>
        /// GatewayOrderStatus derives its State from the whole message through GetOrderStateFromOS,
        /// not from this field alone.
        /// </summary>
        [XmlAttribute("ostat")]
        public GatewayOrderState OrderStatus;

        [XmlAttribute("timefirst")]
        public string TimeFirst;

        [XmlAttribute("timelast")]
        public string TimeLast;

        /// <summary>
        /// fillsz and fillcnt are parsed by GatewayUtilities.ConvertIntFromGWFormat, and
        /// avfillprice goes through the optional price conversion.
        /// </summary>
        [XmlAttribute("fillsz")]
        public string FillSize;

        [XmlAttribute("fillcnt")]
        public string FillsCount;

        [XmlAttribute("avfillprice")]
        public string AverageFillPrice;
    }

    /// <summary>
    /// Transaction state (TS): one change of an order.
    /// </summary>
    [Serializable]
    public class GatewayTransactionState
    {
        [XmlAttribute("when")]
        public string TimeStamp;

        [XmlAttribute("transid")]
        public string TransactionId;

        [XmlAttribute("reftransid")]
        public string ReferenceTransactionId;

        /// <summary>
        /// A plain enum attribute with no Specified flag, so an absent tstat reads as the zero
        /// value.
        /// </summary>
        [XmlAttribute("tstat")]
        public TSTypeTstat TransactionState;

        /// <summary>
        /// Fill, size, price and trail values come as separate old and new raw strings, each null
        /// when its attribute is absent.
        /// </summary>
        [XmlAttribute("fillsz")]
        public string FillSize;

        [XmlAttribute("fillprice")]
        public string FillPrice;

        [XmlAttribute("oldfillsz")]
        public string OldFillSize;

        [XmlAttribute("oldfillprice")]
        public string OldFillPrice;

        [XmlAttribute("oldsz")]
        public string OldOrderSize;

        [XmlAttribute("newsz")]
        public string NewOrderSize;

        [XmlAttribute("oldstopprice")]
        public string OldStopPrice;

        [XmlAttribute("newstopprice")]
        public string NewStopPrice;

        [XmlAttribute("oldlimitprice")]
        public string OldLimitPrice;

        [XmlAttribute("newlimitprice")]
        public string NewLimitPrice;

        [XmlAttribute("oldtrailoffset")]
        public string OldTrailOffset;

        [XmlAttribute("newtrailoffset")]
        public string NewTrailOffset;

        [XmlAttribute("oldordtype")]
        public GatewayOrderType OldOrderType;

        /// <summary>
        /// XmlSerializer sets this to true when it reads oldordtype and writes oldordtype only
        /// while it is true; OldOrderType alone reads as the zero value when absent.
        /// </summary>
        [XmlIgnore]
        public bool OldOrderTypeSpecified;

        [XmlAttribute("newordtype")]
        public GatewayOrderType NewOrderType;

        /// <summary>
        /// The same Specified pairing applies to newordtype, oldduration and newduration below.
        /// </summary>
        [XmlIgnore]
        public bool NewOrderTypeSpecified;

        [XmlAttribute("oldduration")]
        public GatewayDurationType OldDuration;

        [XmlIgnore]
        public bool OldDurationSpecified;

        [XmlAttribute("newduration")]
        public GatewayDurationType NewDuration;

        [XmlIgnore]
        public bool NewDurationSpecified;

        [XmlAttribute("msg")]
        public string Message;

        [XmlAttribute("rejectcode")]
        public string RejectCode;

        [XmlAttribute("algoid")]
        public string AlgorithmId;

        [XmlAttribute("algodesc")]
        public string AlgorithmDescription;

        /// <summary>
        /// No Specified partner, so an absent manual attribute cannot be told from the default
        /// value.
        /// </summary>
        [XmlAttribute("manual")]
        public GatewayBoolean ManualOrder;

        [XmlAttribute("spectype")]
        public string SpeculationType;

        /// <summary>
        /// Repeated TRADE elements, one per fill of this transaction.
        /// </summary>
        [XmlElement("TRADE")]
        public GatewayTransactionTrade[] Trades;

        /// <summary>
        /// GatewayStrategyLegFill has no members, so only the number of STRATEGYLEGFILL elements is
        /// kept.
        /// </summary>
        [XmlElement("STRATEGYLEGFILL")]
        public GatewayStrategyLegFill[] StrategyLegs;

        /// <summary>
        /// Returns null when oldduration was absent instead of the enum's zero value; a TS carrying
        /// only newduration gives null here and a value from GetNewOrderDuration.
        /// </summary>
        public GatewayDurationType? GetOldOrderDuration()
        {
            return OldDurationSpecified ? OldDuration : (GatewayDurationType?)null;
        }

        public GatewayDurationType? GetNewOrderDuration()
        {
            return NewDurationSpecified ? NewDuration : (GatewayDurationType?)null;
        }
    }

    /// <summary>
    /// A trade (fill) of a transaction.
    /// </summary>
    [Serializable]
    public class GatewayTransactionTrade
    {
        [XmlAttribute("stmtdate")]
        public string StatementDate;

        [XmlAttribute("ctype")]
        public string ContractType;

        [XmlAttribute("currency")]
        public string Currency;

        [XmlAttribute("gwtradeid")]
        public string TradeId;

        [XmlAttribute("tradedate")]
        public string TradeDate;

        [XmlAttribute("dispprice")]
        public string DisplayPrice;

        /// <summary>
        /// Both price and dispprice are kept as text; the field name does not make this a number.
        /// </summary>
        [XmlAttribute("price")]
        public string DoublePrice;

        [XmlAttribute("side")]
        public GatewayOrderSide Side;

        [XmlAttribute("sz")]
        public string Size;

        /// <summary>
        /// Leg number as raw text, null when absent.
        /// </summary>
        [XmlAttribute("legnum")]
        public string LegNumber;

        [XmlAttribute("sym")]
        public string FullSymbol;

        [XmlAttribute("when")]
        public string TimeStamp;

        [XmlAttribute("spectype")]
        public string SpeculationType;
    }

    /// <summary>
    /// A fill of a leg of a strategy order.
    /// </summary>
    [Serializable]
    public class GatewayStrategyLegFill
    {
    }

    /// <summary>
    /// New trailing stop or limit price of an order (LWORDERMOD).
    /// </summary>
    [Serializable]
    public class LWORDERMODType
    {
        /// <summary>
        /// XmlAttribute without a name uses the member name, so these lowercase fields are the wire
        /// attribute names, and renaming one changes the XML.
        /// </summary>
        [XmlAttribute]
        public string when;

        [XmlAttribute]
        public string orderid;

        [XmlAttribute]
        public string poguid;

        [XmlAttribute]
        public string gwacctid;

        /// <summary>
        /// The new stop and limit prices are raw strings, each null when its attribute is absent.
        /// </summary>
        [XmlAttribute]
        public string newstpprice;

        [XmlAttribute]
        public string newlmtprice;
    }

    /// <summary>
    /// Reject of an order action.
    /// </summary>
    [Serializable]
    public class GatewayReject
    {
        /// <summary>
        /// The reject text is a nested MSG element, like the one in GatewayClientMessage.
        /// </summary>
        [XmlElement("MSG")]
        public GatewayMessageText Message;

        [XmlAttribute("rejectcode")]
        public string RejectCode;

        [XmlAttribute("when")]
        public string When;

        [XmlAttribute("oa_guid")]
        public string OrderActionGuid;

        [XmlAttribute("oatype")]
        public OATYPE OrderActionType;

        [XmlAttribute("oa_orderid")]
        public string OrderActonOrderId;

        /// <summary>
        /// The GatewayId itself is ignored by XmlSerializer; ClientOrderIdText below is its XML
        /// form.
        /// </summary>
        [XmlIgnore]
        public GatewayId ClientOrderId;

        [XmlAttribute("clordid")]
        public string ClientOrderIdText
        {
            // An invalid id gives null, and a null attribute is not written, so no clordid
            // appears; on read the text is converted to a GatewayId through its explicit
            // conversion.
            get { return ClientOrderId.IsValid ? (string)ClientOrderId : null; }
            set { ClientOrderId = (GatewayId)value; }
        }

        [XmlIgnore]
        public GatewayId OriginalClientOrderId;

        [XmlAttribute("origclordid")]
        public string OriginalClientOrderIdText
        {
            // Same pairing for origclordid: invalid ids write nothing.
            get { return OriginalClientOrderId.IsValid ? (string)OriginalClientOrderId : null; }
            set { OriginalClientOrderId = (GatewayId)value; }
        }
    }
}
