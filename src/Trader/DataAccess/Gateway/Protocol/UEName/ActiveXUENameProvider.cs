/*
 * Names orders with prefix "SCX" plus the application prefix if it is three uppercase Latin
 * letters, otherwise the brand prefix; delivery letter "X".
 */
using QUAREVIA.Trader.Brand;
using QUAREVIA.Trader.DataAccess.Configuration;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.UEName
{
	/// <summary>
	/// ActiveX (internal QT) UE name provider.
	/// </summary>
	internal sealed class ActiveXUENameProvider : UENameProviderBase
	{
		public ActiveXUENameProvider(string ueApplicationNamePrefix)
			: base ("SCX", "X", ueApplicationNamePrefix, BrandInfo.UEApplicationNamePrefix)
		{
		}
	}
}
