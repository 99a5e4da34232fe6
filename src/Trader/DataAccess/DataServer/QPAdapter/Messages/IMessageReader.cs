/*
 * Reader over a packet's bytes that exposes the source buffer and starting offset. It reads
 * fixed-width, bit-level, variable-length and master-table fields, the last as nullable ints. It
 * can skip bits or bytes and reports whether a field of a given size can still be read.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Messages
{
	using Parsers;

	public interface IMessageReader
	{
		byte[] InitialPacket { get; }

		int InitialPacketOffset { get; }

		int ReadByteField();

		int ReadWordField();

		int ReadTripField();

		int ReadQuadField();

		uint ReadDWordField();

		byte[] ReadByteArray();

		int ReadBytes(int nBytes);

		int ReadReverseBytes(int nBytes);

		int ReadBitField(int numBits);

		ulong ReadULongBitField(int numBits);

		int? ReadMtField(MtFieldType type);

		int? ReadMtField(MtFieldType type, bool canBeNegative);
		
		int ReadVariableLengthField(bool signed);

		void SkipBits(int numBits);
		
		void SkipBytes(int nBytes);

		bool CanReadField(int fieldSize);
	}
}
