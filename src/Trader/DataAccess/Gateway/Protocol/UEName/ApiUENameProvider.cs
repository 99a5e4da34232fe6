/*
 * Names orders with prefix "SCA" plus the application prefix if it is three uppercase Latin
 * letters, otherwise the brand prefix; delivery letter "A".
 */
using QUAREVIA.Trader.Brand;
using QUAREVIA.Trader.DataAccess.Configuration;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.UEName
{
	/// <summary>
	/// <c>ComApi</c> (QT API) UE name provider.
	/// </summary>
	internal sealed class ApiUENameProvider : UENameProviderBase
	{
		public ApiUENameProvider(string ueApplicationNamePrefix)
			:base ("SCA", "A", ueApplicationNamePrefix, BrandInfo.UEApplicationNamePrefix)
		{
		}
	}
}
