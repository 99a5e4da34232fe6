/*
 * Exposes the static NetworkChange.NetworkAvailabilityChanged event behind an interface,
 * forwarding every add and remove straight to it.
 */
using System.Net.NetworkInformation;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster
{
    public class NetworkAvailabilityChangeMediator : INetworkAvailabilityChangeMediator
    {
        public event NetworkAvailabilityChangedEventHandler NetworkAvailabilityChanged
        {
            add { NetworkChange.NetworkAvailabilityChanged += value; }
            remove { NetworkChange.NetworkAvailabilityChanged -= value; }
        }
    }
}
