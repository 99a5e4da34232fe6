/*
 * Reads values from a bit-packed byte buffer, mirroring IBitWriter: data decodes correctly only
 * when read back in the same order and bit widths it was written.
 */
using System;

namespace QUAREVIA.Framework.Domain.DataContract
{
	public interface IBitReader
	{
		void Reset();
		int AvailableBits { get; }
		byte[] Bytes { get; }
		void Align();
		void MoveReader(int numberOfBits);

		bool PeekBool();
		byte PeekByte();

		bool ReadBool();
		byte ReadByte();
		/// <param name="numberOfBits">an integer between 1 and 32 inclusive</param>
		uint ReadUInt(int numberOfBits);
		/// <param name="numberOfBits">an integer between 1 and 64 inclusive</param>
		ulong ReadULong(int numberOfBits);

		/// <summary>
		/// Pairs with WriteVarByteULong and WriteVarByteLong, whose encodings use up to 9 and 8
		/// bytes.
		/// </summary>
		ulong ReadVarByteULong();
		long ReadVarByteLong();

		byte[] ReadByteArray(int numberOfBytes);
		byte[] ReadByteArrayToEnd();
		string ReadStringFromBytes(int numberOfBytes);
		string ReadVariableLengthStringFromBytes(int maxNumberOfBytes);
		byte[] ReadCompressedByteArray();
		byte[] ReadCountedByteArray();

		string ReadString();

		double ReadBinaryDouble();
		double ReadDouble();

		DateTime ReadQUAREVIADate();
		DateTime ReadQUAREVIADateTime();

		IBitReader GetCountedReader();
	}
}
