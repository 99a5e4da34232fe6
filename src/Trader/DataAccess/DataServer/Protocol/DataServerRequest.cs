using System.IO;
using QUAREVIA.Trader.DataAccess.DataServer.Enums;

namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol
{
	/// <summary>
	/// A client request to the data server: the client message magic, the request type (one byte), the token
	/// and the parameters of the request (four bytes each), little-endian. The layout is ours: a stand-in data
	/// server reads requests with this class.
	/// </summary>
	public sealed class DataServerRequest : IDataServerRequestData
	{
		/// <summary>
		/// Counts the magic as four bytes, so StructureSize matches Serialize only while
		/// ClientMessageMagic is written as a uint. With two parameters it is 9 + 2 * 4 = 17.
		/// </summary>
		private const int HEADER_SIZE = sizeof(uint) + sizeof(byte) + sizeof(uint);

		public DataServerRequest(uint token, ClientDataRequestType requestType, params uint[] parameters)
		{
			Token = token;
			RequestType = requestType;
			Parameters = parameters;
		}

		public uint Token { get; private set; }

		public ClientDataRequestType RequestType { get; private set; }

		public uint[] Parameters { get; private set; }

		public int StructureSize
		{
			get { return HEADER_SIZE + Parameters.Length * sizeof(uint); }
		}

		public void Serialize(MemoryStream destination)
		{
			// The writer is not disposed, because disposing a BinaryWriter closes the stream the
			// caller owns. Flush moves its bytes into destination.
			var writer = new BinaryWriter(destination);
			writer.Write(MessageConstants.ClientMessageMagic);
			// The request type comes before the token here, the reverse of the order in the
			// ClientResponseData answer head.
			writer.Write((byte)RequestType);
			writer.Write(Token);
			foreach (uint parameter in Parameters)
			{
				// BinaryWriter writes little-endian on every platform.
				writer.Write(parameter);
			}
			writer.Flush();
		}
	}
}
