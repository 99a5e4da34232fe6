/*
 * Reads values bit by bit from a window of a byte array. The position is kept as a byte index plus
 * a count of bits already used from that byte, and bits come from the least significant end of
 * each byte first. The IBitReader members are thin explicit wrappers around private helpers.
 * readUInt and readULong pull fixed-width fields, and readVarByteULong decodes 7-bit groups that
 * carry continuation flags. Most byte-oriented reads, such as strings, counted arrays and
 * compressed blocks, align to a byte boundary first. Reads are checked against the window end and
 * throw ReaderExhaustedException when data runs short. The position is the only mutable state, so
 * Reset, Align and MoveReader can reposition later reads.
 */
using System;
using System.IO;
using System.Text;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Core.Utility.DotZLib;


namespace QUAREVIA.Framework.Domain.Data
{
    /// <summary>
    /// Performs sequential low-level bit reading operations with data that is
    /// represented as an array of bytes.
    /// </summary>
    public class BitReader : IBitReader
    {
        /// <summary>
        /// The caller's array is stored by reference, not copied, so sub-readers from
        /// GetCountedReader and the decompressor read the same storage.
        /// </summary>
        private readonly byte[] _dataBytes;

        /// <summary>
        /// The fixed window [offset, offset + length) set by the constructor; Reset returns to its
        /// start and availableBits measures against its end.
        /// </summary>
        private readonly int
            _initialByteOffset,
            _initialByteLength;

        /// <summary>
        /// _dataBytesOffset is an absolute index into _dataBytes, not relative to the window;
        /// _bitsRead (0..7) counts the low bits of that byte already consumed.
        /// </summary>
        private int
            _dataBytesOffset,
            _bitsRead;

        public BitReader(byte[] dataBytes)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(dataBytes, "dataBytes");

            _dataBytes = dataBytes;
            _initialByteOffset = 0;
            // The window covers the whole array.
            _initialByteLength = dataBytes.Length;

            reset();
        } // ctor()

        public BitReader(byte[] dataBytes, int byteOffset, int byteLength)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(dataBytes, "dataBytes");
            // The offset may equal Length, which gives an empty window at the end; with Length 10,
            // offsets 0..10 pass, and offset 10 allows only byteLength 0.
            if (byteOffset < 0 || byteOffset > dataBytes.Length)
            {
                string message = String.Format("Value must point to byte inside dataBytes array [{0}...{1}].", 0, dataBytes.Length);
                throw new ArgumentOutOfRangeException("byteOffset", byteOffset, message);
            }
            if (byteLength < 0 || byteLength > dataBytes.Length - byteOffset)
            {
                string message = String.Format("Value must point to range inside dataBytes array [{0}...{1}].", 0, dataBytes.Length - byteOffset);
                throw new ArgumentOutOfRangeException("byteLength", byteLength, message);
            }

            _dataBytes = dataBytes;
            _initialByteOffset = byteOffset;
            _initialByteLength = byteLength;

            // Must run after the window fields are set, because it copies the window start into
            // the position.
            reset();
        } // ctor()

        int IBitReader.AvailableBits
        {
            get { return availableBits; }
        } // prop AvailableBits

        byte[] IBitReader.Bytes
        {
            // Returns the window bytes as given to the constructor, whatever the current position.
            get { return ArrayUtil.Slice(_dataBytes, _initialByteOffset, _initialByteLength); }
        } // prop Bytes

        void IBitReader.Reset()
        {
            reset();
        } // Reset()

        void IBitReader.Align()
        {
            align();
        } // Align()

        void IBitReader.MoveReader(int numberOfBits)
        {
            // Seeks relative to the current position in bits; for example, offset 2 with 3 bits
            // read is 19, and moving by 10 gives 29, which becomes offset 3, bit 5.
            int totalBitsRead = _dataBytesOffset * 8 + _bitsRead;
            int newTotalBitsRead = totalBitsRead + numberOfBits;
            if (newTotalBitsRead < 0)
            {
                string message = String.Format("minimum: {0}", (object)(-totalBitsRead));
                throw new ArgumentOutOfRangeException("numberOfBits", newTotalBitsRead, message);
            }

            // The upper limit is the window end in absolute bits; landing exactly on the end is
            // allowed.
            if (newTotalBitsRead > (_initialByteOffset + _initialByteLength) * 8)
            {
                string message = String.Format("maximum: {0}", (object)(_dataBytes.Length * 8 - totalBitsRead));
                throw new ReaderExhaustedException(message);
            }

            _dataBytesOffset = newTotalBitsRead / 8;
            _bitsRead = newTotalBitsRead % 8;
        } // MoveReader()

        bool IBitReader.PeekBool()
        {
            return peekBool();
        } // PeekBool()

        public byte PeekByte()
        {
            // The position is saved and restored so the byte is read at any bit offset without
            // consuming it.
            int offset = _dataBytesOffset;
            int bitOffset = _bitsRead;
            byte result = readByte();
            _dataBytesOffset = offset;
            _bitsRead = bitOffset;
            return result;
        } // PeekByte()

        bool IBitReader.ReadBool()
        {
            return readBool();
        } // ReadBool()

        byte IBitReader.ReadByte()
        {
            return readByte();
        } // ReadByte()

        uint IBitReader.ReadUInt(int numberOfBits)
        {
            return readUInt(numberOfBits);
        } // ReadUInt()

        ulong IBitReader.ReadULong(int numberOfBits)
        {
            return readULong(numberOfBits);
        } // ReadULong()

        ulong IBitReader.ReadVarByteULong()
        {
            return readVarByteULong();
        } // ReadVarByteULong()

        long IBitReader.ReadVarByteLong()
        {
            // A sign bit followed by a var-byte magnitude; a set bit then 5 gives -5, and a set
            // bit with magnitude 0 gives 0.
            bool isNegative = readBool();
            long result = (long)readVarByteULong();
            if (isNegative)
            {
                result = -result;
            }
            return result;
        } // ReadVarByteLong()

        byte[] IBitReader.ReadByteArray(int numberOfBytes)
        {
            // Aligning first means the check counts only whole bytes after the skipped partial
            // byte.
            align();
            checkAvailableBits(numberOfBytes * 8);

            return readByteArray(numberOfBytes);
        } // ReadByteArray()

        public byte[] ReadByteArrayToEnd()
        {
            align();

            // Takes every whole byte left in the window, giving an empty array at the end.
            return readByteArray(availableBits / 8);
        } // ReadByteArrayToEnd()

        string IBitReader.ReadStringFromBytes(int numberOfBytes)
        {
            align();
            checkAvailableBits(numberOfBytes * 8);
            byte[] data = readByteArray(numberOfBytes);
            StringBuilder result = new StringBuilder(numberOfBytes);
            // A fixed-width field: all numberOfBytes are consumed even when a zero byte ends the
            // text early, and each byte becomes the char with the same code.
            for (int i = 0; i < numberOfBytes; ++i)
            {
                if (data[i] == 0)
                {
                    break;
                }
                result.Append((char)data[i]);
            }
            return result.ToString();
        } // ReadStringFromBytes()

        string IBitReader.ReadVariableLengthStringFromBytes(int maxNumberOfBytes)
        {
            align();
            // The returned array includes the terminator, hence Length - 1 below; null means no
            // zero byte within the limit, after the limit's worth of bytes has been consumed.
            byte[] data = readTerminatedByteArray(maxNumberOfBytes, 0);
            if (data == null)
            {
                return null;
            }
            return Encoding.ASCII.GetString(data, 0, data.Length - 1);
        } // ReadVariableLengthStringFromBytes()

        byte[] IBitReader.ReadCompressedByteArray()
        {
            // The declared size is read at the current bit position, before aligning; a size of
            // zero returns at once without reading the compressed-size field.
            ulong uncompressedLength = readVarByteULong();
            if (uncompressedLength > int.MaxValue)
            {
                throw new UnrecognizedDataException(String.Format("Uncompressed size {0} is out of range.", uncompressedLength));
            }
            int uncompressedSize = (int)uncompressedLength;
            if (uncompressedSize == 0)
                return new byte[0];

            // The compressed bytes are handed to the decompressor straight from _dataBytes at
            // _dataBytesOffset, so the position must be byte aligned and the 32-bit size read
            // first.
            align();
            int compressedSize = (int)readUInt(32);
            checkAvailableBytes(compressedSize);
            int uncompressedOffset = 0;
            using (MemoryStream uncompressed = new MemoryStream())
            using (ZLibDecompressor decompressor = new ZLibDecompressor())
            {
                decompressor.InitProcess(_dataBytes, _dataBytesOffset, compressedSize, uncompressedSize);
                do
                {
                    uint decompressedCount = decompressor.Process();
                    // Guards the running total; with a declared size of 100 and 60 bytes received,
                    // a chunk of 50 throws.
                    if (decompressedCount > (uint)(uncompressedSize - uncompressedOffset))
                    {
                        string overflowMessage = string.Format("Decompressed data exceeds expected uncompressed size {0}. Compressed size was {1}."
                               , uncompressedSize, compressedSize);
                        throw new QUAREVIAException(overflowMessage);
                    }
                    uncompressed.Write(decompressor.Data, 0, (int)decompressedCount);
                    uncompressedOffset += (int)decompressedCount;
                }
                while (!decompressor.Finished);
                // The position skips exactly compressedSize bytes, independent of how many bytes
                // the decompressor consumed.
                _dataBytesOffset += compressedSize;
                // Output shorter than declared is rejected too.
                if (uncompressedOffset != uncompressedSize)
                {
                    string message = string.Format("Actual decompressed size {0} did not match expected uncompressed size {1}. Compressed size was {2}."
                           , uncompressedOffset, uncompressedSize, compressedSize);
                    throw new QUAREVIAException(message);
                }

                return uncompressed.ToArray();
            }
        } // ReadCompressedByteArray()

        byte[] IBitReader.ReadCountedByteArray()
        {
            // The position is saved so that any QUAREVIAException, including
            // ReaderExhaustedException and UnrecognizedDataException, leaves the reader where it
            // was; other exception types propagate without the restore.
            int offset = _dataBytesOffset;
            int bitOffset = _bitsRead;
            try
            {
                align();
                // A huge var-byte count can turn negative in the int cast; checkAvailableBytes
                // rejects that, along with counts beyond the whole bytes left.
                int numberOfBytes = (int)readVarByteULong();
                checkAvailableBytes(numberOfBytes);

                return readByteArray(numberOfBytes);
            }
            catch (QUAREVIAException)
            {
                _dataBytesOffset = offset;
                _bitsRead = bitOffset;
                throw;
            }
        } // ReadCountedByteArray()

        string IBitReader.ReadString()
        {
            // Same layout and rollback as ReadCountedByteArray, but the bytes are decoded as
            // UTF-8.
            int offset = _dataBytesOffset;
            int bitOffset = _bitsRead;
            try
            {
                align();
                int numberOfBytes = (int)readVarByteULong();
                checkAvailableBytes(numberOfBytes);

                byte[] data = readByteArray(numberOfBytes);
                
                return Encoding.UTF8.GetString(data);
            }
            catch (QUAREVIAException)
            {
                _dataBytesOffset = offset;
                _bitsRead = bitOffset;
                throw;
            }
        } // ReadString()

        double IBitReader.ReadBinaryDouble()
        {
            int numberOfBytes = sizeof(double);
            // No align here: eight raw bytes are taken at the current bit offset and block-copied
            // into a double in the platform's byte order.
            checkAvailableBits(numberOfBytes * 8);
            byte[] data = readByteArray(numberOfBytes);
            double[] result = new double[1];
            Buffer.BlockCopy(data, 0, result, 0, numberOfBytes);

            return result[0];
        } // ReadBinaryDouble()

        double IBitReader.ReadDouble()
        {
            // Decodes the decimal layout of readDecimal, then converts it.
            return (double)readDecimal();
        } // ReadDouble()

        DateTime IBitReader.ReadQUAREVIADate()
        {
            ulong quareviaDateInDays = readVarByteULong();
            // A day count of 0 is reserved for INVALID_TIME.
            if (quareviaDateInDays == 0)
            {
                return QUAREVIAEpoch.INVALID_TIME;
            }

            return TimeUtilities.FromDays((long)quareviaDateInDays);
        } // ReadQUAREVIADate()

        DateTime IBitReader.ReadQUAREVIADateTime()
        {
            // A fixed-width field with three reserved values: 0, all bits set, and only the top
            // bit set.
            ulong atoms = readULong(QUAREVIAEpoch.QUAREVIA_DATETIME_BITS);
            if (atoms == 0)
            {
                return QUAREVIAEpoch.EARLIEST_TIME;
            }
            if ((long)atoms == ((long)1 << QUAREVIAEpoch.QUAREVIA_DATETIME_BITS) - 1)
            {
                return QUAREVIAEpoch.INVALID_TIME;
            }
            // Subtraction binds tighter than <<, so this is 1 << (BITS - 1), the value with only
            // the top bit set.
            if ((long)atoms == (long)1 << QUAREVIAEpoch.QUAREVIA_DATETIME_BITS - 1)
            {
                return QUAREVIAEpoch.LATEST_TIME;
            }

            return TimeUtilities.FromQUAREVIATimeAtoms((long)atoms);
        } // ReadQUAREVIADateTime()

        public IBitReader GetCountedReader()
        {
            // Reads a var-byte length and returns a reader over the next that many bytes of the
            // same array, and this reader skips past them whether or not the sub-reader is used.
            align();
            int numberOfBytes = (int)readVarByteULong();
            checkAvailableBytes(numberOfBytes);
            IBitReader result = new BitReader(_dataBytes, _dataBytesOffset, numberOfBytes);
            _dataBytesOffset += numberOfBytes;

            return result;
        } // GetCountedReader()

        private void reset()
        {
            _dataBytesOffset = _initialByteOffset;
            _bitsRead = 0;
        } // reset()

        private bool peekBool()
        {
            checkAvailableBits(1);

            // The bit is taken at position _bitsRead counted from the least significant end; byte
            // 0b00000100 with _bitsRead 2 gives true.
            return (_dataBytes[_dataBytesOffset] >> _bitsRead & 1) != 0;
        } // peekBool()

        private void checkAvailableBits(int numberOfBits)
        {
            if (availableBits < numberOfBits)
            {
                throw new ReaderExhaustedException(String.Format("Unable to read {0} bits: not enough data.", numberOfBits));
            }
        } // checkAvailableBits()

        private void checkAvailableBytes(int numberOfBytes)
        {
            // Only whole bytes count because of the round-down, so 20 bits left allows 2 bytes;
            // negative counts are rejected.
            if (numberOfBytes < 0 || numberOfBytes > availableBits / 8)
            {
                throw new ReaderExhaustedException(String.Format("Unable to read {0} bytes: not enough data.", numberOfBytes));
            }
        } // checkAvailableBytes()

        private bool readBool()
        {
            bool result = peekBool();
            // After the eighth bit the position rolls over to bit 0 of the next byte.
            if (++_bitsRead == 8)
            {
                _dataBytesOffset++;
                _bitsRead = 0;
            }
            return result;
        } // readBool()

        private byte readByte()
        {
            checkAvailableBits(8);
            
            if (_bitsRead == 0)
            {
                return _dataBytes[_dataBytesOffset++];
            }

            // Unaligned case with _bitsRead 3: the high 5 bits of this byte become the low 5 bits
            // of the result, and the low 3 bits of the next byte become the top 3. The bit offset
            // is unchanged, and the earlier check guarantees the next byte exists.
            byte result = (byte)(_dataBytes[_dataBytesOffset++] >> _bitsRead);
            byte rest = (byte)(_dataBytes[_dataBytesOffset] << (8 - _bitsRead));
            return (byte)(result | rest);
        } // readByte()

        private uint readUInt(int numberOfBits)
        {
            // Allows 0..32 bits; 0 returns 0 without moving the position.
            if (numberOfBits > 32 || numberOfBits < 0)
            {
                throw new ArgumentOutOfRangeException(String.Format("Unable to create {0}-bit unsigned int.", numberOfBits));
            }

            checkAvailableBits(numberOfBits);

            return readUIntImpl(numberOfBits);
        } // readUInt()

        private uint readUIntImpl(int numberOfBits)
        {
            // totalBytesSize holds the number of bits already placed in result, which is the shift
            // for the next chunk.
            uint result = 0;
            int totalBytesSize = 0;
            if(_bitsRead != 0)
            {
                int bitsLeftInByte = 8 - _bitsRead;
                // Fast path inside the current byte; with _bitsRead 2 and 3 bits wanted, the value
                // is (byte >> 2) & 7 and _bitsRead becomes 5.
                if (bitsLeftInByte > numberOfBits)
                {
                    result = (uint)_dataBytes[_dataBytesOffset] >> _bitsRead;
                    result &= (1u << numberOfBits) - 1;
                    _bitsRead += numberOfBits;
                    return result;
                }

                // Otherwise the rest of the current byte becomes the low bits and the position
                // moves to the next byte.
                result = (uint)(_dataBytes[_dataBytesOffset++] >> _bitsRead);
                totalBytesSize += bitsLeftInByte;
                numberOfBits -= bitsLeftInByte;
                _bitsRead = 0;
            }

            // Whole bytes follow, at most 4, with multi-byte chunks read by BitConverter in the
            // platform's byte order.
            if (numberOfBits >= 8)
            {
                int numberOfBytes = numberOfBits / 8;
                switch (numberOfBytes)
                {
                    case 1:
                        result += ((uint)_dataBytes[_dataBytesOffset++]) << totalBytesSize; 
                        totalBytesSize += 8;
                        break;
                    case 2:
                        result += ((uint)BitConverter.ToUInt16(_dataBytes, _dataBytesOffset)) << totalBytesSize;
                        _dataBytesOffset += 2;
                        totalBytesSize += 16;
                        break;
                    case 3:
                        result += ((uint)_dataBytes[_dataBytesOffset++]) << totalBytesSize;
                        totalBytesSize += 8;
                        result += ((uint)BitConverter.ToUInt16(_dataBytes, _dataBytesOffset)) << totalBytesSize;
                        _dataBytesOffset += 2;
                        totalBytesSize += 16;
                        break;
                    case 4:
                        result += BitConverter.ToUInt32(_dataBytes, _dataBytesOffset) << totalBytesSize;
                        _dataBytesOffset += 4;
                        totalBytesSize += 32;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(String.Format("Wrong number of bytes to get int - {0}.", numberOfBytes));
                }
                numberOfBits %= 8;                
            }

            // The leftover bits come from the low end of the next byte. For 12 bits at _bitsRead
            // 5, that is 3 bits, then 8, then 1, ending at _bitsRead 1.
            if (numberOfBits != 0)
            {
                byte mask = (byte)((1 << numberOfBits) - 1);
                result += ((uint)_dataBytes[_dataBytesOffset] & mask) << totalBytesSize;
                _bitsRead += numberOfBits;
            }

            return result;
        } // readUIntImpl()

        private ulong readVarByteULong()
        {
            // Each byte gives 7 value bits, and its top bit says another byte follows, low groups
            // first; 0xAC 0x02 gives 44 + (2 << 7) = 300.
            int offset = _dataBytesOffset;
            int bitOffset = _bitsRead;

            ulong result = 0;
            int totalBytesSize = 0;
            if (_bitsRead != 0)
            {
                // When unaligned, the rest of the current byte is the first group and its top bit
                // is the flag; at _bitsRead 3, 5 bits are read, mask 16, and a chunk of 11 returns
                // 11.
                int intSize = 7 - _bitsRead;
                byte mask = (byte)(1 << intSize);
                byte firstChunk = (byte)readUInt(intSize + 1);
                if (firstChunk < mask)
                {
                    return firstChunk;
                }

                result = (ulong)(firstChunk - mask);
                totalBytesSize += intSize;
            }

            byte nextChunk;
            do
            {
                if (availableBits < 8)
                {
                    // Restores the starting position when the data ends mid-number.
                    _dataBytesOffset = offset;
                    _bitsRead = bitOffset;
                    throw new ReaderExhaustedException("Unable to read variable byte unsigned long: not enough data.");
                }
                nextChunk = readByte();
                // After 63 bits only one bit of room is left, so the next byte may only be 0 or 1.
                if (totalBytesSize == 63 && nextChunk > 1)
                {
                    _dataBytesOffset = offset;
                    _bitsRead = bitOffset;
                    throw new UnrecognizedDataException("Encoded number is longer than 64 bits.");
                }
                result = result | (((ulong)nextChunk & 127) << totalBytesSize);
                totalBytesSize += 7;
            }
            while (nextChunk > 127);
            
            return result;
        } // readVarByteULong()

        private void align()
        {
            // Skips the rest of a partly read byte and does nothing when already aligned.
            if (_bitsRead > 0)
            {
                _dataBytesOffset++;
                _bitsRead = 0;
            }
        } // align()

        private ulong readULong(int numberOfBits)
        {
            if (numberOfBits > 64 || numberOfBits < 0)
            {
                throw new ArgumentOutOfRangeException(String.Format("Unable to create {0}-bit unsigned long.", numberOfBits));
            }

            checkAvailableBits(numberOfBits);

            return readULongImpl(numberOfBits);
        } // readULong()

        private ulong readULongImpl(int numberOfBits)
        {
            if (numberOfBits <= 32)
            {
                return readUInt(numberOfBits);
            }
            // The low 32 bits come first and the remainder is shifted up; 40 bits is read as 32
            // and then 8.
            return readUInt(32) | ((ulong)readUInt(numberOfBits - 32) << 32);
        } // readULongImpl()

        private byte[] readByteArray(int numberOfBytes)
        {
            // Has no bounds check of its own, so callers must verify the count first; aligned data
            // is block-copied.
            byte[] result = new byte[numberOfBytes];

            if (_bitsRead == 0)
            {
                Buffer.BlockCopy(_dataBytes, _dataBytesOffset, result, 0, numberOfBytes);
                _dataBytesOffset += numberOfBytes;
            }
            else
            {
                for (int i = 0; i < numberOfBytes; ++i)
                {
                    result[i] = readByte();
                }
            }
            
            return result;
        } // readByteArray()

        private byte[] readTerminatedByteArray(int maxNumberOfBytes, byte terminatingByte)
        {
            byte[] result = new byte[maxNumberOfBytes];

            // Each readByte checks the bounds, so running out throws before the limit is reached.
            for (int i = 0; i < maxNumberOfBytes; ++i)
            {
                result[i] = readByte();
                if (result[i] == terminatingByte)
                {
                    Array.Resize(ref result, i + 1);

                    return result;
                }
            }

            return null;
        } // readTerminatedByteArray()

        private decimal readDecimal()
        {
            // The layout is: sign bit, 5-bit scale, high-part flag, var-byte low 64 bits split
            // into lo and mid ints, and an optional var-byte high int; sign 0, scale 2, lo 12345
            // gives 123.45.
            bool totalSign = readBool();
            byte scale = (byte)readUInt(5);
            bool hasHiPart = readBool();
            ulong loPart = readVarByteULong();
            int hiPart = 0;
            if (hasHiPart)
            {
                hiPart = (int)readVarByteULong();
            }

            // A negative zero with scale 0 decodes to the fixed constant below instead of -0.
            if (totalSign && scale == 0 && loPart == 0 && hiPart == 0)
            {
                return new Decimal(268435456, 1042612833, 542101086, true, 0);
            }
            return new Decimal((int)loPart, (int)(loPart >> 32), hiPart, totalSign, scale);
        } // readDecimal()

        private int availableBits
        {
            // With window offset 4 and length 10, the end is 14; at offset 6 with 3 bits read, (14
            // - 6) * 8 - 3 = 61.
            get { return (_initialByteOffset + _initialByteLength - _dataBytesOffset) * 8 - _bitsRead; }
        } // prop availableBits
    } // class BitReader        
} // namespace QUAREVIA.Framework.Domain.Data
