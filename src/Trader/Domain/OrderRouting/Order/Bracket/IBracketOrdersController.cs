/*
 * Manages bracket order chains, each built from a first leg and optional stop-loss and target
 * second legs. Chains are created from a first leg plus price distances and order settings. Order
 * updates and trailing prices are then fed in, and second legs can be looked up or cancelled by
 * guid. Chain changes are raised through BracketOrderChanged with the affected chain.
 */
using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.Order.Chain;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order.Bracket
{
    public interface IBracketOrdersController
    {
        IEnumerable<IOrderChain> BracketOrderChainCollection { get; }

        /// <summary>
        /// Both speculation-type arguments are optional and are null when omitted; the two has
        /// flags let either second leg be left out.
        /// </summary>
        void CreateBracketOrderChain(FirstLeg firstLeg, ScaledPrice stopLossOrderDistance, 
            ScaledPrice targetOrderDistance, int offsetTicks, OrderType stopLossOrderType, 
            OrderModifier stopLossOrderModifier, OrderModifier targetOrderModifier, 
            bool hasStopLossOrder, bool hasTargetOrder, int threshold, int visibleSize,
            bool offsetInPrice, SpeculationType? stopLossOrderSpeculationType = default, SpeculationType? targetOrderSpeculationType = default);

        void UpdateBracketOrders(IList<IOrder> orders);

        void UpdateSecondLegPrice(IEnumerable<GatewayTrailingPrice> trailingPrice);

        /// <summary>
        /// Takes both the new and the old guid so the chain can link the market order that replaces
        /// the original.
        /// </summary>
        void ConvertToMarket(System.Guid newGuid, System.Guid oldGuid);

        IEnumerable<IOrder> GetSecondLegs(System.Guid firstLegGuid);

        /// <summary>
        /// Goes from a second leg's guid back to its first leg, the reverse of GetSecondLegs.
        /// </summary>
        System.Guid GetFirstLegId(System.Guid secondLegGuid);

        IEnumerable<System.Guid> GetPlacedOrderId(System.Guid firstLegGuid);

        void CancelSecondLegsOrder(System.Guid guidFromClient);

        event System.Action<IOrderChain> BracketOrderChanged;
    }
}
