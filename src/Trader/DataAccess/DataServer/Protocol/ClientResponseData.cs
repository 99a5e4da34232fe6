using System.Runtime.InteropServices;
using QUAREVIA.Trader.DataAccess.DataServer.Enums;

namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol
{
	/// <summary>
	/// The head of a data server answer: the SecBuf message type (<see cref="MessageConstants.SECMSGTYPE"/>),
	/// the length of the rest of the message (after this length field), the sub type at <see cref="MessageConstants.SUB_TYPE_OFFSET"/>
	/// (<see cref="ClientDataRequestType.LineData"/> for answers), the token of the request it answers and the type
	/// of the answer; its body follows. Little-endian, packed. The layout is ours: a stand-in data server writes it.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct ClientResponseData
	{
		/// <summary>
		/// Pack = 1 leaves no padding, so the head is 1 + 2 + 1 + 4 + 1 = 9 bytes, the token starts
		/// at offset 4 and the answer type at offset 8.
		/// </summary>
		public byte MessageType;
		/// <summary>
		/// Counts only the bytes after this field, so a head with no body has length 6.
		/// </summary>
		public ushort Length;
		public ClientDataRequestType SubType;
		public uint Token;
		public ClientDataRequestType ClientDataRequestType;
	}

	/// <summary>
	/// The one factory of the data server answers of one kind.
	/// </summary>
	public static class BaseClientResponse<TFactory> where TFactory : IDataServerDataFactory, new()
	{
		/// <summary>
		/// One factory per TFactory type, created once and shared across answers, so a factory must
		/// keep no per-answer state.
		/// </summary>
		public static readonly IDataServerDataFactory Factory = new TFactory();
	}
}
