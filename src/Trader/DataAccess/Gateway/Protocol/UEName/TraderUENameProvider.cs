namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.UEName
{
	/// <summary>
	/// Trader UE name provider
	/// </summary>
	internal sealed class TraderUENameProvider : UENameProviderBase
	{
		/// <summary>
		/// The argument is ignored. Both prefixes are empty, so the name prefix is just SC.
		/// </summary>
		public TraderUENameProvider(string ueApplicationNamePrefix)
            :base("SC", "D", string.Empty, string.Empty)
		{
		}
	}
}
