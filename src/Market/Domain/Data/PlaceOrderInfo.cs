namespace QUAREVIA.Market.Domain.Data
{
    using QUAREVIA.Framework.Core.Utility;
    using QUAREVIA.Framework.Domain.Data;

    /// <summary>
    /// Defines information about order to be placed.
    /// </summary>
    public class PlaceOrderInfo
    {
        public PlaceOrderInfo(PriceType priceType, OrderSide orderSide)
        {
            // A price type with numeric value 0 is rejected. OrderSide is not checked.
            QUAREVIAUtils.VerifyArgument(priceType != 0, "Invalid type of price!");
            PriceType = priceType;
            OrderSide = orderSide;
        }

        /// <summary>
        /// Gets side of order.
        /// </summary>
        public OrderSide OrderSide { get; private set; }

        /// <summary>
        /// Gets price type.
        /// </summary>
        public PriceType PriceType { get; private set; }
    }
}
