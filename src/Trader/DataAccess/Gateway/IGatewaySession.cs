using QUAREVIA.Trader.Core.ComponentFramework;

using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.DataAccess.Gateway
{
    #region GatewaySessionHome
    /// <summary>
    /// Component factory home type for <see cref="IGatewaySession"/>.
    /// </summary>
    public sealed class GatewaySessionHome : ComponentHome<IGatewaySession>
    {
        /// <summary>
        /// With a private constructor, no instance can be created outside this class.
        /// </summary>
        private GatewaySessionHome()
        {
        }
    }
    #endregion GatewaySessionHome
}
