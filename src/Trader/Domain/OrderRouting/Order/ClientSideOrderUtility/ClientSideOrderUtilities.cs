/*
 * Extension methods that change an order kept on the client: its state, or its prices, size and
 * trail offset. Each one acts only on an OrderImpl that has not been sent and otherwise returns
 * without doing anything, so a sent order or another IOrder type is never changed here.
 */
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.DataServer.Price;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order.ClientSideOrderUtility
{
    public static class ClientSideOrderUtilities
    {
        public static void UpdateClientOnlyOrderState(this IOrder order, OrderState orderState)
        {
            var orderLocal = order as OrderImpl;
            if (orderLocal == null || order.Sent)
                return;
            orderLocal.State = orderState;
        }

        public static void ApplyClientOnlyOrder(this IOrder order, 
            ScaledPrice limitPrice,
            ScaledPrice stopPrice,
            int size,
            ScaledPrice trailOffset)
        {
          var orderLocal = order as OrderImpl;
          if (orderLocal == null || order.Sent)
            return;
          orderLocal.ApplyClientSideOrder(limitPrice, stopPrice, size, trailOffset);
        }
    }
}
