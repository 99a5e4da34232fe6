/*
 * Turns a gateway order-event payload into order statuses, trailing-price updates and an optional
 * reject. The factory-driven constructor rejects a payload with no status, trailing-price, reject
 * or acknowledgement content, then converts each part that is present. An internal constructor
 * builds the message directly from already converted arrays with an explicit session id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Class is instantiated dinamically.")]
    public sealed class OrderEventMessage : GatewayResponseMessage
    {
        public readonly GatewayOrderStatus[] Orders;
        public readonly GatewayTrailingPrice[] TrailingPrices;
        public readonly RejectMessage Reject;

        internal static void RegisterFactory(IDictionary<Type, IGatewayResponseMessageFactory> factories) 
        {
            (new MessageFactory()).Register(factories);
        }

        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "Mathod raises ArgumentException")]
        private OrderEventMessage(GatewayOrderEvent data)
        {
            var orderStatusList = data.OS;
            var trailingPriceList = data.LWORDERMOD;

            // A payload holding only an ACK passes this check but leaves every field null, since
            // the ACK is not stored.
            if ((orderStatusList == null || orderStatusList.Length == 0) &&
                (trailingPriceList == null || trailingPriceList.Length == 0) &&
                (data.REJECT == null && data.ACK == null))
            {
                // The exception also leaves the factory's GetMessage, so no message is produced.
                throw new ArgumentException(
                    "Gateway Order Event message has no orderStatus or no trailingPrice elements or no reject info");
            }
            // Orders whose PlaceOrder.IsSyntheticOrder is true are dropped; if all are dropped,
            // Orders is an empty array rather than null.
            if (orderStatusList != null && orderStatusList.Length > 0)
            {
                var syntheticOrderList = new List<GatewayOrderStatus>(data.OS.Length);

                for (int i = 0; i < data.OS.Length; ++i)
                {
                    if (!data.OS[i].PlaceOrder.IsSyntheticOrder)
                    {
                        syntheticOrderList.Add(new GatewayOrderStatus(data.OS[i]));
                    }
                }

                Orders = syntheticOrderList.ToArray();
            }

            // Trailing prices are copied one to one in payload order; absent or empty input leaves
            // TrailingPrices null.
            if (trailingPriceList != null && trailingPriceList.Length > 0)
            {
                TrailingPrices = new GatewayTrailingPrice[data.LWORDERMOD.Length];
                for (int i = 0; i < data.LWORDERMOD.Length; ++i)
                {
                    TrailingPrices[i] = new GatewayTrailingPrice(data.LWORDERMOD[i]);
                }
            }

            if (data.REJECT != null)
            {
                Reject = new RejectMessage(data.REJECT);
            }
        }

        /// <summary>
        /// Reject stays null, and nothing is validated or filtered here.
        /// </summary>
        internal OrderEventMessage(int sessionID, GatewayOrderStatus[] orders, GatewayTrailingPrice[] trailingPrices)
        {
            Orders = orders;
            TrailingPrices = trailingPrices;
            SessionId = sessionID;
        }

        private class MessageFactory : GatewayResponseMessageFactoryBase<GatewayOrderEvent>
        {
            protected override GatewayResponseMessage GetMessage(GatewayOrderEvent data)
            {
                return new OrderEventMessage(data);
            }
        }
    }
}
