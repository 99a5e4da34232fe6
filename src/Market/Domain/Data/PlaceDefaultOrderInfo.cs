/*
 * Adds a default order type and a positive order size to the price type and side held by
 * PlaceOrderInfo.
 */
namespace QUAREVIA.Market.Domain.Data
{
    using QUAREVIA.Framework.Core.Utility;
    using QUAREVIA.Framework.Domain.Data;

    /// <summary>
    /// Order information for on using default configuration settings.
    /// </summary>
    public sealed class PlaceDefaultOrderInfo : PlaceOrderInfo
    {
        public PlaceDefaultOrderInfo(DefaultOrderType orderType, PriceType priceType, OrderSide orderSide,
            int orderSize)
            : base(priceType, orderSide)
        {
            // Runs after the base constructor has checked the price type; a size of 0 or below
            // fails this check.
            QUAREVIAUtils.VerifyArgument(orderSize > 0, "Invalid size of order!");
            OrderType = orderType;
            OrderSize = orderSize;
        }

        public DefaultOrderType OrderType { get; private set; }

        public int OrderSize { get; private set; }
    }
}
