/*
 * Lets code holding only IActiveCollection<IOrder> ask for gateway data; the call is forwarded
 * only when the collection is an OrderCollection, otherwise nothing happens.
 */
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    public static class OrderCollectionExtensions
    {
        public static void RetrieveDataFromGateway(this IActiveCollection<IOrder> collection)
        {
            var orderCollection = collection as OrderCollection;
            if (orderCollection != null)
                orderCollection.RetrieveDataFromGateway();
        }
    }
}
