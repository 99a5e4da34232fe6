/*
 * Names orders with prefix "SC" and delivery letter "C"; the constructor argument is ignored, so
 * no application or brand prefix is added.
 */
using QUAREVIA.Trader.Brand;
using QUAREVIA.Trader.DataAccess.Configuration;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.UEName
{
	/// <summary>
	/// New Comapi UE name provider
	/// </summary>
	internal sealed class ComApiUENameProvider : UENameProviderBase
	{
		public ComApiUENameProvider(string ueApplicationNamePrefix)
			:base ("SC", "C", string.Empty, string.Empty)
		{
		}
	}
}
