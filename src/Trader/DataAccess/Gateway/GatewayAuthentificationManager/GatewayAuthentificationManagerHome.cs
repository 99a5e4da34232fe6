/*
 * Makes the authentication manager component available through the ComponentHome base, and the
 * private constructor stops other code from creating instances.
 */
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.Gateway.GatewayAuthentificationManager
{
    public sealed class GatewayAuthentificationManagerHome : ComponentHome<IGatewayAuthentificationManager>
    {
        private GatewayAuthentificationManagerHome()
        {
        }
    }
}
