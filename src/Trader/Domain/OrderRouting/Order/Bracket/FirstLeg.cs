namespace QUAREVIA.Trader.Domain.OrderRouting.Order.Bracket
{
    using System;
    using QUAREVIA.Trader.DataAccess.DataServer.Price;
    using QUAREVIA.Trader.DataAccess.Gateway;
    using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

    /// <summary>
    /// Represents the the first leg of the order chain. 
    /// </summary>
    public sealed class FirstLeg
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FirstLeg"/> class.
        /// </summary>
        /// <param name="primaryPrice">
        /// The primary price.
        /// </param>
        /// <param name="size">
        /// Size of the order.
        /// </param>
        /// <param name="type">
        /// The order type.
        /// </param>
        /// <param name="symbol">
        /// The symbol name.
        /// </param>
        /// <param name="side">
        /// The order side.
        /// </param>
        /// <param name="accountId">
        /// The account id.
        /// </param>
        /// <param name="duration">
        /// The order duration.
        /// </param>
        /// <param name="goodTillDate">
        /// The expiration time.
        /// </param>
        /// <param name="placeOrderMetrics">
        /// Order Metrics.
        /// </param>
        public FirstLeg(ScaledPrice primaryPrice, int size, OrderType type, string symbol, OrderSide side, int accountId, OrderDuration duration, DateTime goodTillDate, OrderMetrics placeOrderMetrics)
        {
            // No argument is validated, so a zero or negative size or a null symbol is stored as
            // given. GuidFromClient is not set here and stays Guid.Empty until assigned. The
            // target and stop loss distances, visible size, offset tick, trailing peg and
            // algorithm id also keep their defaults until the caller sets them.
            this.Size = size;
            this.PlaceOrderMetrics = placeOrderMetrics;
            this.PrimaryPrice = primaryPrice;
            this.Type = type;
            this.GoodTillDate = goodTillDate;
            this.Duration = duration;
            this.AccountId = accountId;
            this.Side = side;
            // Symbol, side, account, duration, expiration and metrics have private setters, so
            // they are fixed once the constructor returns. Price, size and type remain settable
            // afterwards.
            this.Symbol = symbol;
        }

        /// <summary>
        /// Gets or sets the primary price.
        /// </summary>
        public ScaledPrice PrimaryPrice { get; set; }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// Gets or sets the GuidFromClient.
        /// </summary>
        public Guid GuidFromClient { get; set; }

        /// <summary>
        /// Gets or sets the order type.
        /// </summary>
        public OrderType Type { get; set; }

        /// <summary>
        /// Gets the symbol.
        /// </summary>
        public string Symbol { get; private set; }

        /// <summary>
        /// Gets the order side.
        /// </summary>
        public OrderSide Side { get; private set; }

        /// <summary>
        /// Gets the account id.
        /// </summary>
        public int AccountId { get; private set; }

        /// <summary>
        /// Gets the order duration.
        /// </summary>
        public OrderDuration Duration { get; private set; }

        /// <summary>
        /// Gets the expiration time.
        /// </summary>
        public DateTime GoodTillDate { get; private set; }

        /// <summary>
        /// Gets or sets the target order distance.
        /// </summary>
        public ScaledPrice DistanceTargetOrder { get; set; }

        /// <summary>
        /// Gets or sets the stop loss order distance.
        /// </summary>
        public ScaledPrice DistanceStopLossOrder { get; set; }

        /// <summary>
        /// Gets or sets the visible size of target order.
        /// </summary>
        public int VisibleSizeTargetOrder { get; set; }

        /// <summary>
        /// Gets or sets OffsetTick.
        /// </summary>
        public int OffsetTick { get; set; }

        /// <summary>
        /// Gets or sets TrailingPeg.
        /// </summary>
        public TrailingPeg TrailingPeg { get; set; }

        /// <summary>
        /// Gets the order metrics.
        /// </summary>
        public OrderMetrics PlaceOrderMetrics { get; private set; }

        /// <summary>
        /// Gets or sets AlgorithmId.
        /// </summary>
        public AlgorithmId AlgorithmId { get; set; }
    }
}
