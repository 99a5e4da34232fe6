/*
 * Login failover that walks the address list once, from index 0 upward, and forbids reconnection
 * once the last address is reached. Its factory always creates it without reconfiguration.
 */
using System;
using System.Diagnostics;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster.FailoverStrategy
{
    internal sealed class LoginFailoverStrategy : BaseFailoverStrategy
    {
        private int _currentAddressIndex;
        private bool _allowReconnection = true;
        
        public LoginFailoverStrategy(int addressListCount, string channelName, Action<NextAddressEventArgs> callback)
            : base(addressListCount, channelName, false, callback)
        { }

        /// <summary>
        /// With 3 addresses, calls return 1, 2, then 2 again with reconnection now disallowed; with
        /// 1 address, the first call returns 0 and disallows.
        /// </summary>
        protected override int GetNextAddressIndex()
        {
            int newAddressIndex = _currentAddressIndex + 1;
            if (newAddressIndex < AddressListCount)
                _currentAddressIndex = newAddressIndex;
            else
                _allowReconnection = false;
            
            return _currentAddressIndex;
        }

        [DebuggerStepThrough]
        protected override bool GetAllowReconnection()
        {
            return _allowReconnection;
        }
    }

    public sealed class LoginFailoverStrategyFactory : IFailoverStrategyFactory
    {
        #region Implementation of IFailoverStrategyFactory

        IFailoverStrategy IFailoverStrategyFactory.CreateFailoverStrategy(int addressListCount, string channelName, Action<NextAddressEventArgs> callback)
        {
            return new LoginFailoverStrategy(addressListCount, channelName, callback);
        }

        #endregion
    }
}
