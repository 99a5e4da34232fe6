/*
 * Values are implicit from zero in declaration order, so inserting a member renumbers every later
 * one.
 */
namespace QUAREVIA.Framework.Domain.DataContract
{
	public enum ConnectionProtocolType
	{
		/// <summary>
		/// QUAREVIA Data Protocol
		/// </summary>
		API,

		UDP_Multicast,
		UDP_Broadcast,
        TCP_Socket,
 		Asynchronous,
        X_25,
        PGM_Multicast,
        NETS
	}
}
