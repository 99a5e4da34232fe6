namespace QUAREVIA.Framework.Domain.Data.Communication
{
	/// <summary>
	/// Type of command to send to the multicast gateway from gateway switcher
	/// tools to change a gateway's operational mode
	/// </summary>
	public enum AdministrativeCommand : byte
	{
		/// <summary>
		/// Instruct a passsive gateway to go active
		/// </summary>
		MakeActive,

		/// <summary>
		/// Instruct an active gateway to go passive
		/// </summary>
		MakePassive,

		/// <summary>
		/// Instruct a gateway to take this login
		/// </summary>
		LogIn,

		/// <summary>
		/// Instruct a gateway to release this login
		/// </summary>
		LogOff,

		/// <summary>
		/// Switch a gateway between a primary stream network and a backup stream network
		/// </summary>
		SwitchNetwork
	}
}
