/*
 * Login failover that cycles through the address list, wrapping to index 0, and allows
 * reconnection only on the first two switches. It is always created with reconfiguration required.
 */
using System;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster.FailoverStrategy
{
    internal sealed class LoginFailoverStrategyWithBalancing : BaseFailoverStrategy
    {
        private const int NUMBER_OF_ATTEMPTS = 3;
        private int _currentAttempt;
        private int _currentAddressIndex;

        public LoginFailoverStrategyWithBalancing(int addressListCount, string channelName, Action<NextAddressEventArgs> callback)
            : base(addressListCount, channelName, true, callback)
        { }

        /// <summary>
        /// With 2 addresses, calls return 1, 0, 1. The count rises here before GetAllowReconnection
        /// is read in the callback arguments, so the third switch reports false.
        /// </summary>
        protected override int GetNextAddressIndex()
        {
            _currentAttempt++;
            var newAddressIndex = _currentAddressIndex + 1;
            _currentAddressIndex = newAddressIndex < AddressListCount ? newAddressIndex : 0;
            return _currentAddressIndex;
        }

        protected override bool GetAllowReconnection()
        {
            return _currentAttempt < NUMBER_OF_ATTEMPTS;
        }
    }

    public sealed class LoginFailoverStrategyWithBalancingFactory : IFailoverStrategyFactory
    {
        #region Implementation of IFailoverStrategyFactory

        public IFailoverStrategy CreateFailoverStrategy(int addressListCount, string channelName, Action<NextAddressEventArgs> callback)
        {
            return new LoginFailoverStrategyWithBalancing(addressListCount, channelName, callback);
        }

        #endregion
    }
}
