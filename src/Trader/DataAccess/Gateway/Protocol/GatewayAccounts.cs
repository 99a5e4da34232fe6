/*
 * Declares the XML shapes the gateway exchanges about accounts: FCMs with their accounts,
 * environment changes, and collateral inquiries and reports. It also holds the query builders and
 * row readers for the account risk parameter and strategy leg lists. The classes with Xml
 * attributes map field by field to XML attributes and elements for XmlSerializer. A collateral
 * inquiry gets a fresh id, and Match pairs a report with its inquiry by that id. The two static
 * classes keep their column arrays private, so the row indexes they read always follow their own
 * arrays.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    // Accounts: FCMs with their accounts, environment changes, collateral, account risk parameters and strategy legs.

    [Serializable]
    public class GatewayFCM
    {
        [XmlAttribute("fcmid")]
        public string FcmId;

        [XmlAttribute("fcmname")]
        public string FcmName;

        [XmlAttribute("fcmtype")]
        public GatewayFcmType FcmType;

        [XmlElement("ACCOUNT")]
        public GatewayAccount[] Accounts;
    }

    [Serializable]
    public class GatewayAccount
    {
        [XmlElement("ACCTID")]
        public GatewayAccountId AccountId;

        [XmlAttribute("fcmacctid")]
        public string FcmAccountId;

        [XmlAttribute("name")]
        public string Name;

        [XmlAttribute("prevclosedate")]
        public string PreviousCloseDate;
    }

    [Serializable]
    public class GatewayEnvironmentChange : GatewayServerToClient.ResponseBase
    {
        [XmlAttribute("type")]
        public string ChangeType;

        [XmlAttribute("msgid")]
        public string MessageId;

        [XmlAttribute("lastchunk")]
        public GatewayBoolean IsLastChunk;

        [XmlElement("DLIST")]
        public GatewayDataList[] AdditionalData;

        [XmlElement("FCM")]
        public GatewayFCM[] FCMs;
    }

    [Serializable]
    public class GatewayCollateralInquiry : GatewayClientToServer.RequestBase
    {
        [XmlAttribute("inquiryid")]
        public string InquiryId;

        [XmlAttribute("gwacctid")]
        public string AccountId;

        /// <summary>
        /// XmlSerializer uses this parameterless constructor when reading an inquiry, and it leaves
        /// both ids unset.
        /// </summary>
        public GatewayCollateralInquiry()
        {
        }

        /// <summary>
        /// A new GUID as inquiry id lets Match pick out the report that answers this inquiry, and
        /// the account id is written with the invariant culture.
        /// </summary>
        public GatewayCollateralInquiry(int accountId)
        {
            InquiryId = Guid.NewGuid().ToString();
            AccountId = accountId.ToString(CultureInfo.InvariantCulture);
        }
    }

    [Serializable]
    public class GatewayCollateralReport : GatewayServerToClient.ResponseBase
    {
        [XmlAttribute("inquiryid")]
        public string InquiryId;

        [XmlAttribute("gwacctid")]
        public string AccountId;

        [XmlAttribute("status")]
        public GatewayCollateralReportStatus Status;

        /// <summary>
        /// The amounts are kept as the strings received; no number parsing happens here.
        /// </summary>
        [XmlAttribute("totalmargin")]
        public string TotalMargin;

        [XmlAttribute("purchasingpower")]
        public string PurchasingPower;

        [XmlAttribute("offsetpl")]
        public string OffsetProfitLoss;

        [XmlAttribute("currency")]
        public string Currency;

        [XmlElement("MSG")]
        public GatewayMessageText Message;

        /// <summary>
        /// Calls the handler and returns true only when the report carries the id of the given
        /// inquiry; otherwise it returns false without calling the handler.
        /// </summary>
        public override bool Match(GatewayCollateralInquiry request, Action<GatewayCollateralReport> handler)
        {
            if (InquiryId != request.InquiryId)
            {
                return false;
            }
            handler(this);
            return true;
        }
    }

    /// <summary>
    /// How open trade equity or market value of options counts in the purchasing power.
    /// </summary>
    public enum PurchasingPowerCalculationMode
    {
        /// <summary>
        /// None is the value 0, the default, and is what toCalculationMode gives for any code other
        /// than 0, 1 or 2.
        /// </summary>
        None,
        Disabled,
        OnlyLoss,
        Full,
    }

    /// <summary>
    /// The account risk parameters query ("accountriskparameters") and its rows.
    /// </summary>
    public static class GatewayAccountRiskParameters
    {
        private const string QUERY_NAME = "accountriskparameters";
        /// <summary>
        /// ResponseRow reads by index in this order: 0 account, 1 margin flag, 2 and 3 the Mvo
        /// settings, 4 and 5 the Ote settings.
        /// </summary>
        private static readonly string[] _columns = { "gwacctid", "marginenabled", "mvobba", "mvoinpp", "otebba", "oteinpp" };

        public sealed class ResponseRow
        {
            public int AccountId { get; private set; }
            public bool MarginSubsystemEnabledForAccount { get; private set; }
            public bool CalculateMvoUsingBestBidAsk { get; private set; }
            public PurchasingPowerCalculationMode MvoInPurchasingPower { get; private set; }
            public bool CalculateOteUsingBestBidAsk { get; private set; }
            public PurchasingPowerCalculationMode OteInPurchasingPower { get; private set; }

            internal ResponseRow(string[] values)
            {
                // int.Parse throws FormatException on an empty or non-numeric account id, which
                // stops the enumeration of GetData at that row.
                AccountId = int.Parse(values[0], CultureInfo.InvariantCulture);
                // Only "1" is true; an empty or any other value gives false.
                MarginSubsystemEnabledForAccount = values[1] == "1";
                CalculateMvoUsingBestBidAsk = values[2] == "1";
                MvoInPurchasingPower = toCalculationMode(values[3]);
                CalculateOteUsingBestBidAsk = values[4] == "1";
                OteInPurchasingPower = toCalculationMode(values[5]);
            }

            private static PurchasingPowerCalculationMode toCalculationMode(string value)
            {
                // Maps the codes 0, 1 and 2 to Disabled, OnlyLoss and Full, and anything else,
                // empty included, to None.
                switch (value)
                {
                    case "0": return PurchasingPowerCalculationMode.Disabled;
                    case "1": return PurchasingPowerCalculationMode.OnlyLoss;
                    case "2": return PurchasingPowerCalculationMode.Full;
                    default: return PurchasingPowerCalculationMode.None;
                }
            }
        }

        /// <summary>
        /// Adds no account list; GetQuery builds on this query and narrows it to one account.
        /// </summary>
        public static QLISTType GetQueryForAllAccounts()
        {
            return new QLISTType { qtype = QUERY_NAME, QCOLUMN = QCOLUMNType.Create(_columns) };
        }

        public static QLISTType GetQuery(int accountId)
        {
            QLISTType query = GetQueryForAllAccounts();
            query.AddAccountList(new[] { accountId });
            return query;
        }

        public static IEnumerable<ResponseRow> GetData(GatewayDataList dataList)
        {
            // dataList must not be null, and rows are read lazily, so parse errors appear only on
            // enumeration.
            return dataList.GetColumns(_columns).Select(values => new ResponseRow(values));
        }
    }

    /// <summary>
    /// The query of the legs of a strategy ("strategylegs") and its rows.
    /// </summary>
    public static class GatewayStrategies
    {
        private const string QUERY_NAME = "strategylegs";
        private const string STRATEGY_COLUMN = "strategy";
        /// <summary>
        /// The strategy name is only a filter column; the rows read are these three, in this index
        /// order.
        /// </summary>
        private static readonly string[] _columns = { "legnumber", "quantity", "legcontract" };

        public sealed class ResponseRow
        {
            public int LegNumber { get; private set; }
            public int Quantity { get; private set; }
            public string LegContract { get; private set; }

            internal ResponseRow(string[] values)
            {
                LegNumber = int.Parse(values[0], CultureInfo.InvariantCulture);
                Quantity = int.Parse(values[1], CultureInfo.InvariantCulture);
                LegContract = values[2];
            }
        }

        public static QLISTType GetQuery(string fullGatewayName)
        {
            // A single leaf, strategy equal to the given name, is the whole filter, so the list
            // holds only the legs of that one strategy.
            var leaf = new QFLTLEAFType { colname = STRATEGY_COLUMN, leafop = QFLTLEAFTypeLeafop.eq, value = fullGatewayName };
            return new QLISTType
            {
                qtype = QUERY_NAME,
                QCOLUMN = QCOLUMNType.Create(_columns),
                QLISTFLT = new QLISTFLTType { QFLTEXPR = new QFLTEXPRType { Item = leaf } }
            };
        }

        public static IEnumerable<ResponseRow> GetData(GatewayDataList dataList)
        {
            return dataList.GetColumns(_columns).Select(values => new ResponseRow(values));
        }
    }
}
