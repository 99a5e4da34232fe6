/*
 * Value handed to a failover callback: the address index to try next and whether reconnection is
 * still allowed, both taken from the strategy at the moment of the switch.
 */
using System.Diagnostics;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster.FailoverStrategy
{
    public struct NextAddressEventArgs
    {
        private readonly int _addressIndex;
        private readonly bool _allowReconnection;

        public NextAddressEventArgs(int addressIndex, bool allowReconnection)
        {
            _addressIndex = addressIndex;
            _allowReconnection = allowReconnection;
        }

        public int AddressIndex
        {
            [DebuggerStepThrough]
            get { return _addressIndex; }
        }

        public bool AllowReconnection
        {
            [DebuggerStepThrough]
            get { return _allowReconnection; }
        }
    }
}
