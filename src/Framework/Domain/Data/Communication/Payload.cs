/*
 * Builds and splits a payload: a byte buffer of a given PayloadDataType that carries messages.
 * AddMessage appends each message to a BitWriter as its length, written as a variable-byte number,
 * followed by its bytes, and counts it. Data and Size expose the writer's bytes and its
 * BytesWritten count. The static GetMessages splits received bytes by type: for PackedBinary it
 * reads counted byte arrays one after another, and for LegacyPacket and String it returns the
 * whole range as one message. Reset clears the buffer, the count and the type so the instance can
 * be filled again.
 */
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Domain.DataContract.Communication;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;

namespace QUAREVIA.Framework.Domain.Data.Communication
{
    public sealed class Payload
    {
        private PayloadDataType _payloadDataType = PayloadDataType.Undefined;
        private int _messageCount;
        private IBitWriter _payloadData;

        public int MessageCount { get { return _messageCount; } }

        public PayloadDataType PayloadDataType
        {
            get { return _payloadDataType; }
            set { _payloadDataType = value; }
        }

        public byte[] Data { get { return _payloadData.Bytes; } }
        public int Size { get { return _payloadData.BytesWritten; } }

        /// <summary>
        /// Constructs a payload using the specified type.
        /// </summary>
        public Payload(PayloadDataType payloadDataType) : this(payloadDataType, 0) { }

        /// <summary>
        /// Constructs a payload with the specified (possibly unknown) type, with an initial capacity for payload
        /// messages.
        /// </summary>
        public Payload(PayloadDataType payloadDataType, int capacity)
        {
            _payloadDataType = payloadDataType;
            _payloadData = new BitWriter(capacity);
        }

        /// <summary>
        /// Constructs a payload of the specified type holding the given bytes.
        /// </summary>
        public Payload(PayloadDataType payloadDataType, byte[] payloadBytes)
        {
            _payloadDataType = payloadDataType;
            // The given bytes are written as they are, with no length prefix, and MessageCount
            // stays 0 for a payload built this way; a null array throws NullReferenceException on
            // Length.
            _payloadData = new BitWriter(payloadBytes.Length);
            _payloadData.WriteByteArray(payloadBytes);
        }

        public void AddMessage(byte[] message)
        {
            _payloadData.WriteVarByteULong((ulong)message.Length);
            _payloadData.WriteByteArray(message);
            _messageCount++;
        }

        public static IList<byte[]> GetMessages(PayloadDataType payloadDataType, byte[] payloadBytes)
        {
            return GetMessages(payloadDataType, payloadBytes, 0, payloadBytes.Length);
        }

        public static IList<byte[]> GetMessages(
            PayloadDataType payloadDataType, byte[] payloadBytes, int offset, int length)
        {
            IList<byte[]> messages = null;
            switch (payloadDataType)
            {
            case PayloadDataType.PackedBinary:
                messages = new List<byte[]>();
                try
                {
                    IBitReader payloadReader = new BitReader(payloadBytes, offset, length);
                    // Reading continues until no bits remain. If the reader throws
                    // ArgumentException or QUAREVIAException part way through, the error is logged
                    // and the messages read so far are returned instead of the exception.
                    while (payloadReader.AvailableBits > 0)
                    {
                        messages.Add(payloadReader.ReadCountedByteArray());
                    }
                }
                catch (System.ArgumentException e)
                {
                    Log.Error(e, "Message is not long enough to parse.");
                }
                catch (QUAREVIAException e)
                {
                    Log.Error(e, "Message is not long enough to parse.");
                }
                break;                
            
            case PayloadDataType.LegacyPacket:
            case PayloadDataType.String:
                messages = new List<byte[]>();
                // The offset and length range is copied out and returned as a single message
                // without further splitting.
                messages.Add(ArrayUtil.Slice(payloadBytes, offset, length));
                break;
            }
            // Any other type, including Undefined, leaves messages null, so callers receive null
            // rather than an empty list.
            return messages;
        }

        public void Reset()
        {
            if (_payloadData == null)
            {
                _payloadData = new BitWriter();
            }
            else
            {
                _payloadData.Reset();
            }
            
            // The type goes back to Undefined, so it has to be set again before the payload is
            // reused.
            _payloadDataType = PayloadDataType.Undefined;
            _messageCount = 0;
        }
    }
}
