namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.PacketProvider
{
	///<summary>
	/// Packet data provider. 
	/// Interacts with Data-Line server or Sec-Buf server according to configuration.
	///</summary>
	public interface IPacketProvider
	{
		/// <summary>
		/// Provides direct access to packet contents with specified size.
		/// </summary>
		/// <param name="packet">Direct access to internal buffer</param>
		/// <param name="length">Amount of valid bytes in returned array</param>
		bool GetPacket(out byte[] packet, out int length);
	}
}
