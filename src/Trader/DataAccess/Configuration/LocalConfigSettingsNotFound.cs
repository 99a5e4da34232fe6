namespace QUAREVIA.Trader.DataAccess.Configuration
{
	using System;

	/// <summary>
	/// The configuration of the local configurator (its storage sections) is missing.
	/// </summary>
	[Serializable]
	public sealed class LocalConfigSettingsNotFound : LocalConfiguratorException
	{
		/// <summary>
		/// Sealed; catching LocalConfiguratorException also catches this one.
		/// </summary>
		public LocalConfigSettingsNotFound( string message )
			: base( message )
		{
		}
	}
}
