using System.Collections;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter {
	using Messages;

	///<summary>
	/// Packet data provider. 
	/// Interacts with Data-Line server or Sec-Buf server according to configuration.
	///</summary>
	public interface IParseMessageArgs {
		IPacketHeader PacketHeader { get; }
		IMessageReader MessageReader { get; }
		ArrayList ParsedObjectList { get; }
		QUAREVIA2005MsgType MessageType { get; }
		/// <summary>
		/// This is an int, whereas RegisterParseMessage takes a QUAREVIA2005MsgSubType.
		/// </summary>
		int MsgSubType { get; }
		int MessageLength { get; }
	}
}
