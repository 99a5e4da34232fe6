/*
 * Binds IGatewayTransformer to ComponentHome through a sealed subtype that adds no members of its
 * own.
 */
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.Gateway
{
  public sealed class GatewayTransformerHome: ComponentHome<IGatewayTransformer>
  {

    #region Constructors
    /// <summary>
    /// Private, so code outside this class cannot create an instance.
    /// </summary>
    private GatewayTransformerHome()
    {
    }

    #endregion
  }

}
