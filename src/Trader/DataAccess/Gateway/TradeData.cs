using System;
using System.Globalization;

namespace QUAREVIA.Trader.DataAccess.Gateway
{
    /// <summary>
    ///		Immutable class for storing all available trade data.
    /// </summary>
    public sealed class TradeData
    {
        ///<summary>Lowest possible value for leg number</summary>
        public const int DEFAULT_LEG_NUMBER = 1;

        /// <summary>
        /// Date time
        /// </summary>
        public readonly DateTime When;

        /// <summary>
        /// Quantity (buy)
        /// </summary>
        public readonly int LongValue;

        /// <summary>
        /// Quantity (sell)
        /// </summary>
        public readonly int ShortValue;

        /// <summary>
        /// Full symbol
        /// </summary>
        public readonly string FullSymbol;

        /// <summary>
        /// Price of last trade.
        /// </summary>
        public readonly decimal TradePrice;

        /// <summary>
        /// Price (in form ready for display).
        /// </summary>
        public readonly string DisplayPrice;

        /// <summary>
        /// Account ID
        /// </summary>
        public readonly int AccountID;

        /// <summary>
        /// QGW Trade ID
        /// </summary>
        public readonly GatewayId TradeID;

        /// <summary>
        /// QGW transaction ID
        /// </summary>
        public readonly GatewayId TransactionID;

        /// <summary>
        /// QGW Order ID
        /// </summary>
        public readonly GatewayId OrderID;

        /// <summary>
        /// Number of first spread leg
        /// </summary>
        public readonly int LegNumber;

        /// <summary>
        /// Exchange contract name
        /// </summary>
        public readonly string ExchangeContractName;

        /// <summary>
        /// Trader name
        /// </summary>
        public readonly string TraderFullName;

        /// <summary>
        /// Date in corresponding historical order statement
        /// </summary>
        public readonly DateTime StatementDate;
        /// <summary>
        /// Null when no speculation type was given. It is assigned last in the constructor.
        /// </summary>
        public readonly SpeculationType? SpeculationType;

        /// <summary>
        /// Set only by the historical-trade constructor, so it stays false for trades built with
        /// the other constructor.
        /// </summary>
        public bool IsAPS { get; private set; }
        /// <summary>
        /// Type of transaction Single or Multiple
        /// </summary>
        public readonly TradeType TradeType;

        /// <summary>
        /// Equals the one non-zero side, because the constructor lets only one side be positive.
        /// For example, long 5 and short 0 give 5. It is held as long, not int.
        /// </summary>
        private readonly long _quantity;
        private readonly string _uniqueIdentifier;
        private readonly string _currencySymbol;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="when"></param>
        /// <param name="fullNameInGatewayFormat"></param>
        /// <param name="longValue"></param>
        /// <param name="shortValue"></param>
        /// <param name="tradePrice"></param>
        /// <param name="accountId"></param>
        /// <param name="gwTradeId"></param>
        /// <param name="transactionId"></param>
        /// <param name="orderId"></param>
        /// <param name="tradeType"></param>
        /// <param name="currencySymbol"></param>
        /// <param name="displayPrice"></param>
        /// <param name="legNumber"></param>
        /// <param name="exchangeContractName"></param>
        /// <param name="traderFullName"></param>
        /// <param name="statementDate"></param>
        public TradeData(DateTime when, string fullNameInGatewayFormat, int longValue, int shortValue, decimal tradePrice, int accountId, GatewayId gwTradeId,
            GatewayId transactionId, GatewayId orderId, TradeType tradeType, string currencySymbol, string displayPrice, int legNumber,
            string exchangeContractName, string traderFullName, DateTime statementDate, SpeculationType? speculationType)
        {
            // These values are stored without checks. The checks below cover only the symbol, the
            // currency and the two quantities.
            AccountID = accountId;
            TradeID = gwTradeId;
            TransactionID = transactionId;
            OrderID = orderId;
            TradeType = tradeType;
            LegNumber = legNumber;
            ExchangeContractName = exchangeContractName;
            TraderFullName = traderFullName;
            StatementDate = statementDate;
            

            // A null and an empty symbol both throw ArgumentNullException, even though an empty
            // string is not null.
            if (string.IsNullOrEmpty(fullNameInGatewayFormat))
            {
                throw new ArgumentNullException("fullNameInGatewayFormat");
            }

            if (string.IsNullOrEmpty(currencySymbol))
            {
                throw new ArgumentNullException("currencySymbol");
            }

            if (longValue < 0)
            {
                throw new System.ArgumentException("longValue cannot be negative");
            }

            if (shortValue < 0)
            {
                throw new System.ArgumentException("shortValue cannot be negative");
            }

            // Together with the two sign checks above, exactly one side must be positive. (3, 0)
            // and (0, 3) pass; (0, 0) and (3, 2) throw.
            if (longValue == 0 && shortValue == 0)
            {
                throw new System.ArgumentException("Either longValue or shortValue must be zero, but not both");
            }

            if (longValue != 0 && shortValue != 0)
            {
                throw new System.ArgumentException("Either longValue or shortValue must be zero, but not both");
            }

            When = when;
            // Symbol and currency are upper-cased with the invariant culture, so the stored text
            // does not depend on the user's culture settings.
            FullSymbol = fullNameInGatewayFormat.ToUpper(CultureInfo.InvariantCulture);
            _currencySymbol = currencySymbol.ToUpper(CultureInfo.InvariantCulture);
            DisplayPrice = displayPrice;
            LongValue = longValue;
            ShortValue = shortValue;
            TradePrice = tradePrice;

            // Must follow the FullSymbol assignment, because the symbol is appended to the hash
            // code. For example, hash 1234 with symbol "ABC" gives "1234ABC".
            _uniqueIdentifier = GetHashCode() + FullSymbol;

            _quantity = LongValue + ShortValue;
            SpeculationType = speculationType;
        }
        /// <summary>
        /// Constructor for historical trades
        /// </summary>
        /// <param name="when"></param>
        /// <param name="fullNameInGatewayFormat"></param>
        /// <param name="longValue"></param>
        /// <param name="shortValue"></param>
        /// <param name="tradePrice"></param>
        /// <param name="accountId"></param>
        /// <param name="tradeType"></param>
        /// <param name="currencySymbol"></param>
        /// <param name="displayPrice"></param>
        /// <param name="statementDate"></param>
        /// <param name="isAPS"></param>
        /// <param name="speculationType"></param>
        public TradeData(DateTime when, string fullNameInGatewayFormat, int longValue, int shortValue, decimal tradePrice,
            int accountId, TradeType tradeType, string currencySymbol, string displayPrice,
            DateTime statementDate, bool isAPS, SpeculationType? speculationType)
            : this(when, fullNameInGatewayFormat, longValue, shortValue, tradePrice, accountId, GatewayId.Empty, GatewayId.Empty, GatewayId.Empty, tradeType, currencySymbol, displayPrice, DEFAULT_LEG_NUMBER, string.Empty, string.Empty, statementDate, speculationType)
        {
            // This runs after the chained constructor, so its argument checks fire first.
            // Historical trades get empty gateway ids, leg number 1 and empty contract and trader
            // names.
            if (TradeType == TradeType.Today)
            {
                throw new System.ArgumentException("This constructor is for historical trades only!", "tradeType");
            }

            // Set after the TradeType check, so a rejected call never gets this far.
            IsAPS = isAPS;
        }

        /// <summary>
        /// Gets the currency symbol.
        /// </summary>
        /// <value>The currency symbol.</value>
        public string CurrencySymbol
        {
            get { return _currencySymbol; }
        }

        /// <summary>
        /// Quantity
        /// </summary>
        public long Quantity
        {
            // Never zero for a constructed instance, since one side is always positive.
            get { return _quantity; }
        }

        /// <summary>
        ///  Обеспечивает уникальность по контракту и бирже для одновременного кэширования в пуле ордеров и истории заказов.
        ///  NCHARTS-541:
        ///		HashCode уникален для одного трейда в рамках смблола.
        ///	    В списке ордеров только один контракт - все уникально.
        ///	    В истории несколько контрактов, и могут быть дубликаты ордерайди - добавляем к ХэшКоду тикер.
        /// </summary>
        public string UniqueIdentifier
        {
            get { return _uniqueIdentifier; }
        }
    }
}
