/*
 * Packs values bit by bit into a byte buffer that grows as needed. _dataBytesOffset and
 * _bitsWritten together hold the write position. Every write funnels into writeBits, which ORs
 * bits into place, or into writeByteArray's block copy when the position is on a byte boundary.
 * The variable-length integer form is the base for lengths, dates and the decimal form of doubles.
 * Align moves to the next byte boundary. Reset clears the used bytes, because the OR-based writing
 * needs zeroed bits.
 */
using System;
using System.Text;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Core.Utility.DotZLib;


namespace QUAREVIA.Framework.Domain.Data
{
    /// <summary>
    /// Performs sequential low-level bit writing operations into a growing array of bytes,
    /// in the layout that <see cref="BitReader"/> reads: values are packed from the least
    /// significant bit of each byte up, multi-byte values little-endian.
    /// </summary>
    public class BitWriter : IBitWriter
    {
        /// <summary>
        /// Initial buffer length in bytes; ensureCapacity at least doubles it whenever more room is
        /// needed.
        /// </summary>
        private const int DEFAULT_CAPACITY = 64;
        /// <summary>
        /// Each variable-length byte carries 7 value bits; VAR_BYTE_CONTINUATION is its eighth,
        /// highest bit, set when more bytes follow.
        /// </summary>
        private const int VAR_BYTE_CHUNK_WIDTH = 7;
        private const byte VAR_BYTE_CONTINUATION = 128;
        /// <summary>
        /// Five bits hold any decimal scale, which ranges from 0 to 28.
        /// </summary>
        private const int DECIMAL_SCALE_WIDTH = 5;
        /// <summary>
        /// WriteDouble compares against this value and writes a match in the short sign-only form.
        /// </summary>
        private static readonly decimal MINUS_TEN_POWER_28 = new Decimal(268435456, 1042612833, 542101086, true, 0);

        /// <summary>
        /// Working buffer; it can be longer than BytesWritten, and Array.Resize in ensureCapacity
        /// replaces it with a new array.
        /// </summary>
        private byte[] _dataBytes;

        /// <summary>
        /// _dataBytesOffset is the byte being filled and _bitsWritten the bits already used in it,
        /// always 0 to 7, because a full byte moves the offset on at once.
        /// </summary>
        private int
            _dataBytesOffset,
            _bitsWritten;

        public BitWriter() : this(DEFAULT_CAPACITY)
        {
        } // ctor()

        public BitWriter(int capacity)
        {
            // A capacity of zero or less becomes 1, so the doubling in ensureCapacity always
            // starts from a non-empty array.
            _dataBytes = new byte[Math.Max(capacity, 1)];
        } // ctor()

        public int BytesWritten
        {
            // A partly filled byte counts: an offset of 3 with 5 bits written gives 4 bytes.
            get { return _bitsWritten == 0 ? _dataBytesOffset : _dataBytesOffset + 1; }
        } // prop BytesWritten

        /// <summary>
        /// This is the live internal array, unused tail included, and it goes stale after the next
        /// growth.
        /// </summary>
        public byte[] WorkingArray
        {
            get { return _dataBytes; }
        } // prop WorkingArray

        public byte[] Bytes
        {
            get { return ArrayUtil.Slice(_dataBytes, 0, BytesWritten); }
        } // prop Bytes

        public bool IsEmpty
        {
            get { return BytesWritten == 0; }
        } // prop IsEmpty

        public void Reset()
        {
            // This is needed because writeBits ORs into existing bytes. Leftover bits would mix
            // into later writes. Bytes past BytesWritten are never written, so they are still
            // zero.
            Array.Clear(_dataBytes, 0, BytesWritten);
            _dataBytesOffset = 0;
            _bitsWritten = 0;
        } // Reset()

        public void Align()
        {
            // The unused high bits of the current byte stay as they are, zero on a fresh or reset
            // buffer.
            if (_bitsWritten > 0)
            {
                _dataBytesOffset++;
                _bitsWritten = 0;
            }
        } // Align()

        public void SkipBits(int numberOfBits)
        {
            if (numberOfBits < 0)
            {
                throw new ArgumentOutOfRangeException("numberOfBits", numberOfBits, "minimum: 0");
            }
            ensureCapacity(numberOfBits);
            // Example: an offset of 2 with 3 bits written, skipping 10, gives 16 + 3 + 10 = 29
            // bits, so the new offset is 3 with 5 bits written. The skipped bits are left
            // untouched.
            int newTotalBitsWritten = _dataBytesOffset * 8 + _bitsWritten + numberOfBits;
            _dataBytesOffset = newTotalBitsWritten / 8;
            _bitsWritten = newTotalBitsWritten % 8;
        } // SkipBits()

        public void WriteBool(bool val)
        {
            writeBits(val ? 1UL : 0UL, 1);
        } // WriteBool()

        public void WriteByte(byte val)
        {
            writeBits(val, 8);
        } // WriteByte()

        public void WriteUInt(uint val, int bitsToWrite)
        {
            // Only the lowest bitsToWrite bits of val are written; higher bits are dropped by the
            // masking in writeBits, and 0 writes nothing.
            if (bitsToWrite > 32 || bitsToWrite < 0)
            {
                throw new ArgumentOutOfRangeException(String.Format("Unable to write {0}-bit unsigned int.", bitsToWrite));
            }
            writeBits(val, bitsToWrite);
        } // WriteUInt()

        public void WriteULong(ulong val, int bitsToWrite)
        {
            if (bitsToWrite > 64 || bitsToWrite < 0)
            {
                throw new ArgumentOutOfRangeException(String.Format("Unable to write {0}-bit unsigned long.", bitsToWrite));
            }
            writeBits(val, bitsToWrite);
        } // WriteULong()

        /// <summary>
        /// Writes 7 bits a byte, the high bit telling that more follow; when the writer is not aligned,
        /// the rest of the current byte holds the lowest bits and its highest bit tells the same.
        /// </summary>
        public void WriteVarByteULong(ulong val)
        {
            // When the position is unaligned, the rest of the current byte carries the first
            // chunk. Example: with 3 bits written, intSize is 4 and mask is 16. A value below 16
            // fills the byte with a clear top bit and ends there. For 100, the write is (100 & 15)
            // | 16 = 20, val becomes 6, and the loop writes 6 as one byte.
            if (_bitsWritten != 0)
            {
                // With 7 bits written, intSize is 0. A single bit is written, set only if any
                // value follows.
                int intSize = VAR_BYTE_CHUNK_WIDTH - _bitsWritten;
                ulong mask = 1UL << intSize;
                if (val < mask)
                {
                    writeBits(val, intSize + 1);
                    return;
                }
                writeBits((val & (mask - 1)) | mask, intSize + 1);
                val >>= intSize;
            }

            do
            {
                // Example for 300: the first chunk is 44, val becomes 2, and the continuation bit
                // makes it 172. Then 2 is written alone, giving bytes 0xAC and 0x02. Zero writes a
                // single 0 byte.
                byte chunk = (byte)(val & (VAR_BYTE_CONTINUATION - 1));
                val >>= VAR_BYTE_CHUNK_WIDTH;
                if (val != 0)
                {
                    chunk |= VAR_BYTE_CONTINUATION;
                }
                writeBits(chunk, 8);
            }
            while (val != 0);
        } // WriteVarByteULong()

        public void WriteVarByteLong(long val)
        {
            WriteBool(val < 0);
            // The magnitude is computed as -(val + 1) + 1 so that long.MinValue does not overflow
            // on negation: it yields 2^63. For -5 the result is 4 + 1 = 5.
            WriteVarByteULong(val < 0 ? (ulong)(-(val + 1)) + 1 : (ulong)val);
        } // WriteVarByteLong()

        public void WriteByteArray(byte[] sourceByteArray, int sourceByteOffset, int bytesToCopy)
        {
            // Aligning first means writeByteArray takes the block-copy path.
            Align();
            writeByteArray(sourceByteArray, sourceByteOffset, bytesToCopy);
        } // WriteByteArray()

        public void WriteByteArray(byte[] byteArray)
        {
            WriteByteArray(byteArray, 0, byteArray.Length);
        } // WriteByteArray()

        /// <summary>
        /// Writes the uncompressed size, then (aligned) the 32-bit size of the zlib data and the zlib data.
        /// </summary>
        public void WriteByteArrayCompressed(byte[] byteArray)
        {
            // The length is written before aligning, so it may use the unaligned variable-length
            // form. An empty array stops here, with no alignment and no compressed block.
            WriteVarByteULong((ulong)byteArray.Length);
            if (byteArray.Length == 0)
            {
                return;
            }

            Align();
            byte[] compressed = ZLibCompressor.Compress(byteArray, 0, byteArray.Length);
            // The compressed size is a fixed 32-bit field that comes right after the alignment,
            // followed by the zlib bytes.
            WriteUInt((uint)compressed.Length, 32);
            writeByteArray(compressed, 0, compressed.Length);
        } // WriteByteArrayCompressed()

        public void WriteCountedByteArray(byte[] byteArray)
        {
            // Aligning before the count puts both the count and the bytes on byte boundaries.
            Align();
            WriteVarByteULong((ulong)byteArray.Length);
            writeByteArray(byteArray, 0, byteArray.Length);
        } // WriteCountedByteArray()

        public void WriteString(string s)
        {
            // Encoding.UTF8.GetBytes throws ArgumentNullException for a null string.
            WriteCountedByteArray(Encoding.UTF8.GetBytes(s));
        } // WriteString()

        public void WriteBinaryDouble(double val)
        {
            // BitConverter uses the machine's byte order. No alignment is done here, so on an
            // unaligned position the 8 bytes go through writeBits one by one.
            byte[] data = BitConverter.GetBytes(val);
            writeByteArray(data, 0, data.Length);
        } // WriteBinaryDouble()

        /// <summary>
        /// Writes the value as a decimal: sign, 5-bit scale, whether the high 32 bits follow, the low 64 bits,
        /// then the high 32 bits. A negative zero of scale 0 stands for -10^28.
        /// </summary>
        public void WriteDouble(double val)
        {
            // The cast to decimal throws OverflowException for NaN, infinities and values outside
            // the decimal range, and it rounds the value to a limited number of significant
            // digits.
            decimal value = (decimal)val;
            int[] bits = decimal.GetBits(value);
            // decimal.GetBits returns the 96-bit integer in elements 0 to 2; element 3 has the
            // sign in bit 31 and the scale in bits 16 to 23.
            bool totalSign = bits[3] < 0;
            byte scale = (byte)(bits[3] >> 16);
            ulong loPart = (uint)bits[0] | (ulong)(uint)bits[1] << 32;
            int hiPart = bits[2];
            if (value == decimal.Zero)
            {
                // A zero, including a negative zero, is always written with a clear sign. That
                // keeps the negative-zero pattern free for the case below.
                totalSign = false;
            }
            else if (value == MINUS_TEN_POWER_28)
            {
                // A match is written as only a sign bit, scale 0, a clear high flag and a low part
                // of 0.
                totalSign = true;
                scale = 0;
                loPart = 0;
                hiPart = 0;
            }

            WriteBool(totalSign);
            WriteUInt(scale, DECIMAL_SCALE_WIDTH);
            // Example: 1.5 is stored as 15 with scale 1, so it is written as sign 0, scale 1 in 5
            // bits, flag 0 and the variable-length integer 15.
            WriteBool(hiPart != 0);
            WriteVarByteULong(loPart);
            if (hiPart != 0)
            {
                // The cast keeps the 32-bit pattern of the high part as an unsigned value.
                WriteVarByteULong((uint)hiPart);
            }
        } // WriteDouble()

        public void WriteQUAREVIADate(DateTime date)
        {
            // The invalid time is written as a count of 0 days.
            if (date == QUAREVIAEpoch.INVALID_TIME)
            {
                WriteVarByteULong(0);
                return;
            }
            WriteVarByteULong((ulong)TimeUtilities.ToDays(date));
        } // WriteQUAREVIADate()

        public void WriteQUAREVIADateTime(DateTime dateTime)
        {
            ulong atoms;
            if (dateTime == QUAREVIAEpoch.INVALID_TIME)
            {
                // The invalid time fills every bit of the QUAREVIA_DATETIME_BITS field.
                atoms = (1UL << QUAREVIAEpoch.QUAREVIA_DATETIME_BITS) - 1;
            }
            else if (dateTime == QUAREVIAEpoch.LATEST_TIME)
            {
                // The shift binds more loosely than the subtraction, so this is 1 <<
                // (QUAREVIA_DATETIME_BITS - 1): only the top bit of the field is set.
                atoms = 1UL << QUAREVIAEpoch.QUAREVIA_DATETIME_BITS - 1;
            }
            else
            {
                atoms = (ulong)TimeUtilities.ToQUAREVIATimeAtoms(dateTime);
            }
            WriteULong(atoms, QUAREVIAEpoch.QUAREVIA_DATETIME_BITS);
        } // WriteQUAREVIADateTime()

        private void ensureCapacity(int numberOfBits)
        {
            // Example: an offset of 5 with 6 bits written and 10 more bits gives 5 + (6 + 10 + 7)
            // / 8 = 7 bytes. The bits land in bytes 5 and 6.
            int requiredBytes = _dataBytesOffset + (_bitsWritten + numberOfBits + 7) / 8;
            if (requiredBytes > _dataBytes.Length)
            {
                // Growth is at least a doubling, so a long run of small writes resizes only a few
                // times.
                Array.Resize(ref _dataBytes, Math.Max(requiredBytes, _dataBytes.Length * 2));
            }
        } // ensureCapacity()

        private void writeBits(ulong val, int numberOfBits)
        {
            ensureCapacity(numberOfBits);
            while (numberOfBits > 0)
            {
                int bitsToByte = Math.Min(8 - _bitsWritten, numberOfBits);
                // Example: with 6 bits written and 5 bits of 0b10111 to write, the low 2 bits go
                // to the top of the current byte, then 0b101 goes to the next byte from bit 0. The
                // OR needs those target bits to be zero.
                _dataBytes[_dataBytesOffset] |= (byte)((val & ((1UL << bitsToByte) - 1)) << _bitsWritten);
                val >>= bitsToByte;
                numberOfBits -= bitsToByte;
                _bitsWritten += bitsToByte;
                if (_bitsWritten == 8)
                {
                    _dataBytesOffset++;
                    _bitsWritten = 0;
                }
            }
        } // writeBits()

        private void writeByteArray(byte[] source, int offset, int count)
        {
            // On a byte boundary the bytes are block-copied in one step; otherwise each byte is
            // spread over two buffer bytes by writeBits.
            if (_bitsWritten == 0)
            {
                ensureCapacity(count * 8);
                Buffer.BlockCopy(source, offset, _dataBytes, _dataBytesOffset, count);
                _dataBytesOffset += count;
                return;
            }
            for (int i = offset; i < offset + count; ++i)
            {
                writeBits(source[i], 8);
            }
        } // writeByteArray()
    } // class BitWriter
} // namespace QUAREVIA.Framework.Domain.Data
