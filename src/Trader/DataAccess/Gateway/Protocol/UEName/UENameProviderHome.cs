using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.UEName
{
	/// <summary>
	/// Component home of the UE name provider
	/// </summary>
	public sealed class UENameProviderHome : ComponentHome<IUENameProvider>
	{
		/// <summary>
		/// The constructor is private so no instance is created; callers use the static
		/// ComponentHome members.
		/// </summary>
		private UENameProviderHome()
		{
		}
	}
}
