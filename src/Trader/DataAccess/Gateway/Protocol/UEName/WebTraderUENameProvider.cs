/*
 * Names orders with prefix "SCW" plus the application prefix if it is three uppercase Latin
 * letters, otherwise the brand prefix; delivery letter "W".
 */
using QUAREVIA.Trader.Brand;
using QUAREVIA.Trader.DataAccess.Configuration;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.UEName
{
	/// <summary>
	/// QT WebTrader (internal) UE name provider.
	/// </summary>
	internal sealed class WebTraderUENameProvider : UENameProviderBase
	{
		public WebTraderUENameProvider(string ueApplicationNamePrefix)
			: base ("SCW", "W", ueApplicationNamePrefix, BrandInfo.UEApplicationNamePrefix)
		{
		}
	}
}
