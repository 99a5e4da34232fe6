/*
 * Base class for strategy factories that hold a reconfiguration flag, fixed at construction, for
 * subclasses to pass to each strategy they create.
 */
using System;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster.FailoverStrategy
{
    public abstract class BaseFailoverStrategyFactory : IFailoverStrategyFactory
    {
        protected readonly bool RequiresReconfiguration;

        #region Implementation of IFailoverStrategyFactory

        public abstract IFailoverStrategy CreateFailoverStrategy(int addressListCount, string channelName, Action<NextAddressEventArgs> callback);

        #endregion

        public BaseFailoverStrategyFactory(bool requiresReconfiguration)
        {
            RequiresReconfiguration = requiresReconfiguration;
        }
    }
}
