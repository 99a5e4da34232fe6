/*
 * Reads values from a byte buffer at a moving position made of a byte offset plus a bit offset
 * inside the current byte. Bit fields are taken most-significant bit first and may span bytes. The
 * byte readers advance only the byte offset: ReadBytes is big-endian and the other multi-byte
 * readers are little-endian. SetMessage installs a buffer and rewinds it, and SetMessageOffset
 * moves to a message start. AssignEndOfCurrentMessageOffset, called at that start, sets the limit
 * that ReadMtField and CanReadField test; the other reads do not consult it.
 */
using System;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Market.Domain.Data.Basic;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol.Price;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Messages;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Parsers;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Messages
{
    internal class QUAREVIA2005MessageReader : IMessageReader
    {
        private byte[]  _message;
        /// <summary>
        /// Byte reads start at this offset whatever _bitOffset holds, so callers finish bit fields
        /// on a byte boundary before reading bytes.
        /// </summary>
        private int     _byteOffset;
        /// <summary>
        /// Number of leading bits of _message[_byteOffset] already consumed, from 0 to 7.
        /// </summary>
        private int     _bitOffset;

        private int     _endOfCurrentMessageOffset;

        internal void SetMessage(byte[] bytes)
        {
            _message    = bytes;
            _byteOffset = 0;
            _bitOffset  = 0;
        }

        internal void SetMessageOffset(int offset)
        {
            _byteOffset = offset;
            _bitOffset  = 0;
        }

        internal void AssignEndOfCurrentMessageOffset(int messageLength)
        {
            // Must be called while _byteOffset is at the start of the message so the limit lands
            // just past its last byte.
            _endOfCurrentMessageOffset = _byteOffset + messageLength;
        }

        // bitOffset number for byte is starting from 0
        public int ReadBitField(int numBits)
        {
            // Example with _bitOffset 0, numBits 12 and bytes 0xAB 0xCD: the whole-byte step gives
            // 0xAB, then the last four bits append 0xC, so the result is 0xABC and _bitOffset
            // becomes 4.
            int val = 0;

            // handle partially read byte case
            if (0 != _bitOffset)
            {
                int bitsToReadFromByte = 8 - _bitOffset;
                // Case where the field ends inside this byte. Shifting left by _bitOffset drops
                // the consumed bits, and the mask keeps the next numBits of the 8-bit window. For
                // example, byte 10110100 with _bitOffset 2 and numBits 3 yields 110 = 6.
                if (bitsToReadFromByte > numBits)
                {
                    val = _message[_byteOffset] << _bitOffset;
                    val &= ((1 << numBits) - 1) << (8 - numBits);
                    val >>= (8 - numBits);
                    _bitOffset += numBits;
                    return val;
                }
                else
                {
                    // Otherwise take every remaining low bit of the byte and move to the next byte
                    // boundary before reading further.
                    val         = _message[_byteOffset] & ((1 << bitsToReadFromByte) - 1);
                    numBits     -= bitsToReadFromByte;
                    _bitOffset  = 0;
                    ++_byteOffset;
                }
            }

            // read unread byte, if there at least one left
            if (numBits >= 8)
            {
                int numBytes  = numBits / 8;
                val          <<= numBytes * 8;
                val          |= ReadBytes(numBytes);
                numBits      %= 8;
            }

            // read last bits
            if (0 != numBits)
            {
                // Takes the top numBits of the next byte and leaves _byteOffset on that byte, with
                // _bitOffset marking how far it was read.
                byte lastBitsMask  = (byte)(((1 << numBits) - 1) << (8 - numBits));
                val              <<= numBits;
                val              |= (_message[_byteOffset] & lastBitsMask) >> (8 - numBits);
                _bitOffset       += numBits;
            }

            return val;
        }

        public ulong ReadULongBitField(int numBits)
        {
            if (numBits <= NUM_INT_BITS)
            {
                return (ulong)(uint)ReadBitField(numBits);
            }
            // The first 32 bits read form the high part. For example, with numBits 40, those 32
            // bits are shifted up by 8 and the next 8 bits fill the low part.
            ulong hi = (ulong)(uint)ReadBitField(NUM_INT_BITS) << (numBits - NUM_INT_BITS);
            ulong lo = (ulong)(uint)ReadBitField(numBits - NUM_INT_BITS);
            return hi | lo;
        }

        public unsafe int ReadReverseBytes(int nBytes)
        {
            fixed (byte* pt = &_message[_byteOffset])
            {
                // The offset advances before decoding, but pt stays pinned at the field's first
                // byte. Bytes are little-endian, so 0x34 0x12 gives 0x1234.
                _byteOffset += nBytes;

                if (nBytes > 2)
                {
                    if (nBytes == 3)
                        return pt[0] | pt[1] << 8 | pt[2] << 16;
                    return pt[0] | pt[1] << 8 | pt[2] << 16 | pt[3] << 24;
                }
                if (nBytes == 2)
                    return pt[0] | pt[1] << 8;
                return pt[0];
            }
        }

        public byte[] ReadByteArray()
        {
            byte[] blob = null;
            // A one-byte length prefix; a zero length yields null and consumes only the prefix
            // byte.
            int len = _message[_byteOffset++];
			if(len > 0)
			{
				blob = new byte[len];
				Array.Copy(_message, _byteOffset, blob, 0, len);
				_byteOffset += len;
			}
			return blob;
        }

        public int ReadByteField()
        {
            return _message[_byteOffset++];
        }

        public int ReadWordField()
        {
            // C# evaluates the left operand first, so the first byte becomes the low half.
            return _message[_byteOffset++] | (_message[_byteOffset++] << 8);
        }

        public int ReadBytes(int nBytes)
        {
            unsafe
            {
                fixed (byte* pt = &_message[_byteOffset])
                {
                    _byteOffset += nBytes;

                    // Big-endian, unlike ReadReverseBytes: 0x12 0x34 gives 0x1234.
                    if (nBytes > 2)
                    {
                        if (nBytes == 3)
                            return *pt << 16 | pt[1] << 8 | pt[2];
                        return *pt << 24 | pt[1] << 16 | pt[2] << 8 | pt[3];
                    }
                    if (nBytes == 2)
                        return *pt << 8 | pt[1];
                    return *pt;
                }
            }
        }

        public int ReadTripField()
        {
            return _message[_byteOffset++] |
                   _message[_byteOffset++] << 8 |
                   _message[_byteOffset++] << 16;
        }

        public int ReadQuadField()
        {
            // A set top bit in the fourth byte makes the result negative; ReadDWordField returns
            // the same bits as uint.
            return _message[_byteOffset++] |
                   _message[_byteOffset++] << 8 |
                   _message[_byteOffset++] << 16 |
                   _message[_byteOffset++] << 24;
        }

        public uint ReadDWordField()
        {
            return ((uint)_message[_byteOffset++] |
                   (uint)_message[_byteOffset++] << 8 |
                   (uint)_message[_byteOffset++] << 16 |
                   (uint)_message[_byteOffset++] << 24);
        }


        public int? ReadMtField(MtFieldType type)
        {
            return ReadMtField(type, false);
        }

        /// <summary>
        /// Scans tag/value pairs up to the message end, expecting tags in ascending order. When it
        /// meets a larger tag, it rewinds to that tag and returns null, so a later call for a
        /// higher tag can still find it. Callers therefore request fields in ascending tag order.
        /// An absent tag also returns null.
        /// </summary>
        public int? ReadMtField(MtFieldType type, bool canBeNegative)
        {
            int pos = _byteOffset;

            while (_byteOffset < this._endOfCurrentMessageOffset)
            {
                int curType = this.ReadByteField();
                if (curType == (byte)type)
                {
                    return readMtFieldValue(canBeNegative);
                }

                if (curType > (byte)type)
                {
                    _byteOffset = pos;
                    return null;
                }

                skipMtFieldValue();

                pos = _byteOffset;
            }
            return null;
        }

        private void skipMtFieldValue()
        {
            // A value ends with the byte whose high bit is set; the bytes before it have that bit
            // clear.
            int curByte;
            do
            {
                curByte = ReadByteField() & MT_FIELD_END_MASK;
            }
            while (curByte != MT_FIELD_END_MASK);
        }

        private int readMtFieldValue(bool canBeNegative)
        {
            long myValue = 0;
            int myShift = 0;
            int curByte;
            int isLast;

            // Collects 7-bit groups, lowest first. For example, 0x05 then 0x81 gives 5 + (1 << 7)
            // = 133.
            do
            {
                curByte = ReadByteField();
                isLast = (curByte & MT_FIELD_END_MASK);
                myValue += (curByte & VALUE_BITS_MASK) << myShift;
                myShift += VALUE_BITS_SHIFT_MASK;
            }
            while (isLast != MT_FIELD_END_MASK);

            // Bit 0x40 of the last byte is the sign, and every bit above the collected width is
            // set to one. For example, a single byte 0xFF gives 0x7F with shift 7, which extends
            // to -1.
            if (canBeNegative && ((curByte & 0x40) != 0))
            {
                myValue = (uint)((int)(uint)myValue | (((~0) << myShift)));
            }

            return (int)myValue;
        }

        public int ReadVariableLengthField(bool signed)
        {
            return readMtFieldValue(signed);
        }

        public void SkipBits(int numBits)
        {
            // Carries bit overflow into the byte offset. For example, _bitOffset 6 plus a 3-bit
            // skip gives _bitOffset 1 and one extra byte.
            _byteOffset += numBits / 8;
            _bitOffset  += numBits % 8;
            if (_bitOffset >= 8)
            {
                _bitOffset = _bitOffset % 8;
                ++_byteOffset;
            }
        }

        public void SkipBytes(int nBytes)
        {
            _byteOffset += nBytes;
        }

        public byte[] InitialPacket
        {
            get
            {
                return _message;
            }
        }
        
        /// <summary>
        /// Reports only the byte offset; any partial-bit position is not included.
        /// </summary>
        public int InitialPacketOffset
        {
            get
			{
				return _byteOffset;
			}
        }

        public bool CanReadField(int fieldSize)
        {
            // True when fieldSize more bytes fit before the end set by
            // AssignEndOfCurrentMessageOffset.
            return _byteOffset + fieldSize <= _endOfCurrentMessageOffset;
        }

        private const int BITS_PER_BYTE         = 8;
        private const int NUM_INT_BITS          = 32;
        private const int NUM_LONG_BITS         = 64;
        /// <summary>
        /// Marks the last byte of a variable-length field.
        /// </summary>
        private const int MT_FIELD_END_MASK     = 0x80;
        /// <summary>
        /// The seven payload bits of each variable-length byte; VALUE_BITS_SHIFT_MASK below is how
        /// far each group moves up.
        /// </summary>
        private const int VALUE_BITS_MASK       = 0x7f;
        private const int VALUE_BITS_SHIFT_MASK = 7;
        private const int NEGATIVE_PRICE_MASK   = 0x40;

    }
}
