/*
 * Builds an order flagged as not real, kept only on the client, from a place-order message.
 */
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order.ClientSideOrderUtility
{
    public static class ClientSideOrderFactory
    {
        public static IOrder CreateClientOnlyOrder(PlaceOrderMessage placeOrder)
        {
            return new OrderImpl(placeOrder, isRealOrder: false);
        }
    }
}
