/*
 * Failover that cycles through the address list without end, wrapping from the last index to 0,
 * and always allows reconnection. Its factory passes its reconfiguration flag to each strategy,
 * and the parameterless factory constructor uses false.
 */
using System;
using System.Diagnostics;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster.FailoverStrategy
{
    internal sealed class ReloginFailoverStrategy : BaseFailoverStrategy
    {
        private int _currentAddressIndex;

        public ReloginFailoverStrategy(int addressListCount, string channelName, bool requiresReconfiguration, Action<NextAddressEventArgs> callback)
            : base(addressListCount, channelName, requiresReconfiguration, callback)
        {
            _currentAddressIndex = 0;
        }

        /// <summary>
        /// With 3 addresses, calls return 1, 2, 0, 1 and so on; with one address every call returns
        /// 0, and with zero addresses every call returns 0 as well.
        /// </summary>
        protected override int GetNextAddressIndex()
        {
            var newAddressIndex = _currentAddressIndex + 1;
            _currentAddressIndex = newAddressIndex < AddressListCount ? newAddressIndex : 0;
            return _currentAddressIndex;
        }

        [DebuggerStepThrough]
        protected override bool GetAllowReconnection()
        {
            return true;
        }
    }

    public sealed class ReloginFailoverStrategyFactory : BaseFailoverStrategyFactory
    {
        public ReloginFailoverStrategyFactory()
            : this(false)
        { }

        public ReloginFailoverStrategyFactory(bool requiresReconfiguration)
            : base(requiresReconfiguration)
        { }

        public override IFailoverStrategy CreateFailoverStrategy(int addressListCount, string channelName, Action<NextAddressEventArgs> callback)
        {
            return new ReloginFailoverStrategy(addressListCount, channelName, RequiresReconfiguration, callback);
        }
    }
}
