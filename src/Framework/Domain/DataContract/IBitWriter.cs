using System;

namespace QUAREVIA.Framework.Domain.DataContract
{
	/// <summary>
	/// Provides methods for storing data into byte array.
	/// </summary>
	public interface IBitWriter
	{
		/// <summary />
		void Reset();
		/// <summary />
		int BytesWritten { get; }
		/// <summary />
		byte[] WorkingArray { get; }
		/// <summary />
		byte[] Bytes { get; }
		/// <summary />
		bool IsEmpty { get; }

		/// <summary />
		void Align();
		/// <summary />
		void SkipBits(int numberOfBits);
		/// <summary />
		void WriteBool(bool val);
		/// <summary />
		void WriteByte(byte val);
		/// <param name="bitsToWrite">an integer between 1 and 32 inclusive</param>
		void WriteUInt(uint val, int bitsToWrite);
		/// <param name="bitsToWrite">an integer between 1 and 64 inclusive</param>
		void WriteULong(ulong val, int bitsToWrite);
		/// <param name="val">a maximum of 9 bytes will be used to write</param>
		void WriteVarByteULong(ulong val);
		/// <param name="val">a maximum of 8 bytes will be used to write</param>
		void WriteVarByteLong(long val);
		/// <summary />
		void WriteByteArray(byte[] sourceByteArray, int sourceByteOffset, int bytesToCopy);
		/// <summary />
		void WriteByteArray(byte[] byteArray);
		/// <summary />
		void WriteByteArrayCompressed(byte[] byteArray);
		/// <summary />
		void WriteCountedByteArray(byte[] byteArray);
		/// <summary />
		void WriteString(string s);
		/// <summary />
		void WriteBinaryDouble(double val);
		/// <summary />
		void WriteDouble(double val);
		/// <summary />
		void WriteQUAREVIADate(DateTime date);
		/// <summary />
		void WriteQUAREVIADateTime(DateTime dateTime);
	}
}
