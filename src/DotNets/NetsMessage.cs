using System;
using System.Runtime.InteropServices;
using System.IO;

namespace QUAREVIA.DotNets
{
    /// <summary>
    /// Net message class.
    /// </summary>
    public sealed class NetsMessage : ICloneable
    {
        /// Number of net priorities
        private const int NETS_PRIORITIES_COUNT = 8;
        /// <summary>
        /// The low three flag bits hold the priority, 0 to 7.
        /// </summary>
        private const int NETS_PRIORITIES_MASK = 0x07;
        /// Message urgency flag
        private const int URGENT = 1 << 15;
        /// Set if message was compressed
        private const int COMPRESSED = 1 << 14;

        /// <summary>
        /// Volatile, so a reader on another thread sees the mark set by ResetNativeData.
        /// </summary>
        private volatile Boolean _processed;

        #region Properties
        /// <summary>
        /// Get message type.
        /// </summary>
        public int MsgType
        {
            get
            {
                return _type;
            }
            private set
            {
                // Every constructor sets the type through here, so each message type lies in
                // 0..0xFFFF.
                if (!NetsMsgType.IsValid(value))
                    throw new ArgumentOutOfRangeException("MsgType");
                _type = value;
            }
        }

        /// <summary>
        /// Null while the payload is still only in the native buffer or no payload was given.
        /// DataBuffer fills it on first use.
        /// </summary>
        private ArraySegment<byte>? _data=null;

        /// <summary>
        /// Get a copy of message data.
        /// </summary>
        public byte[] Data
        {
            get
            {
                var bytes = DataBuffer;
                // A segment covering part of its array is copied once and cached as a whole-array
                // segment. Later calls return that array without copying: offset 4 and count 10 in
                // a 20-byte array give a 10-byte array. A whole-array segment returns the array
                // the message itself holds.
                if (bytes.Offset != 0 || bytes.Count != bytes.Array.Length)
                {
                    byte[] data = new byte[bytes.Count];
                    Array.Copy(bytes.Array, bytes.Offset, data, 0, bytes.Count);
                    _data = new ArraySegment<byte>(data);
                    return data;
                }
                else
                {
                    return bytes.Array;
                }
            }
        }
        internal ArraySegment<byte> DataBuffer
        {
            get
            {
                // The first access copies the native bytes into a managed array. After that the
                // payload stays readable even after ResetNativeData. Without that copy, the first
                // access after the reset throws.
                return (_data ?? (_data = new ArraySegment<byte>(getData()))).Value;
            }
        }
        /// <summary>
        /// Get message data size.
        /// </summary>
        public int DataSize
        {
            get
            {
                // Reports the size without forcing a copy. After ResetNativeData, with nothing
                // cached, this is 0.
                return _data==null ? _nativeDataSize : _data.Value.Count;
            }
        }

        /// <summary>
        /// Get/Set Urgent message flag. 
        /// </summary>
        public Boolean IsUrgent
        {
            get
            {
                // Bit 15 marks urgent and bit 14 compressed. Bits 0-2 hold the priority, and other
                // bits are kept as given to Flags.
                return (_flags & URGENT) != 0;
            }
            private set
            {
                if (value) _flags |= URGENT;
                else _flags &= ~URGENT;
            }
        }

        /// <summary>
        /// Get or set compressed message flag. 
        /// </summary>
        public Boolean IsCompressed
        {
            get
            {
                return (_flags & COMPRESSED) != 0;
            }
            private set
            {
                if (value) _flags |= COMPRESSED;
                else _flags &= ~COMPRESSED;
            }
        }

        /// <summary>
        /// Get/Set message priority.
        /// </summary>
        public NetsPriority Priority
        {
            get
            {
                // Flags 0xC005 give priority 5, with the compressed and urgent bits also set.
                return (NetsPriority)(byte)(_flags & NETS_PRIORITIES_MASK);
            }
            private set
            {
                var tmp = (byte)value;
                // Values 8 to 255 do not fit in the three priority bits.
                if (tmp<0 || tmp>=NETS_PRIORITIES_COUNT)
                    throw new ArgumentOutOfRangeException("NetsMessage.Priority");
                // Only the priority bits are replaced; the urgent and compressed bits are kept.
                _flags = (_flags & ~NETS_PRIORITIES_MASK) | tmp;
            }
        }

        /// <summary>
        /// Get/set message flags.
        /// </summary>
        public NetsMessageFlags Flags
        {
            get
            {
                return (NetsMessageFlags)_flags;
            }
            private set 
            {
                // Taken as is, with no range check; this sets the priority bits too.
                _flags = (int)value; 
            }
        }
        #endregion

        #region constructors
        /// <summary>
        /// The native buffer is wrapped, not copied. It must stay valid until ResetNativeData is
        /// called.
        /// </summary>
        internal NetsMessage(int msgType, IntPtr data, int dataSize)
        {
            this.MsgType = msgType;
            _nativeData = data;
            _nativeDataSize = dataSize;
        }

        /// <summary>
        /// Create NetsMessage.
        /// </summary>
        /// <param name="msgType">Message type identifier.</param>
        public NetsMessage(int msgType)
        {
            this.MsgType = msgType;
        }

        /// <summary>
        /// Create NetsMessage.
        /// </summary>
        /// <param name="msgType">Message type identifier.</param>
        /// <param name="flags">NETS message flags.</param>
        public NetsMessage(int msgType, NetsMessageFlags flags)
        {
            this.MsgType = msgType;
            this.Flags = flags;
        }

        /// <summary>
        /// Create NETS message.
        /// </summary>
        /// <param name="msgType">Message type identifier.</param>
        /// <param name="payload">Byte payload.</param>
        /// <param name="flags">NETS message flags.</param>
        public NetsMessage(int msgType, byte[] payload, NetsMessageFlags flags)
        {
            this.MsgType = msgType;
            this.Flags = flags;
            // The array is wrapped, not copied, so later changes to it change the payload. A null
            // payload makes the ArraySegment constructor throw ArgumentNullException.
            setData(new ArraySegment<byte>(payload));
        }

		/// <summary>
		/// Create NETS message.
		/// </summary>
		/// <param name="msgType">Message type identifier.</param>
		/// <param name="payload">Byte payload.</param>
		/// <param name="flags">NETS message flags.</param>
		public NetsMessage(int msgType, ArraySegment<byte> payload, NetsMessageFlags flags)
		{
			this.MsgType = msgType;
			this.Flags = flags;
			// The segment is kept as given; Data copies it only when it does not cover its whole
			// array.
			setData(payload);
		}

        /// <summary>
        /// Create NETS message with normal priority.
        /// </summary>
        /// <param name="msgType">Message type identifier.</param>
        /// <param name="payload">Byte payload.</param>
        public NetsMessage(int msgType, byte[] payload)
        {
            this.MsgType = msgType;
            setData(new ArraySegment<byte>(payload));
        }

        /// <summary>
        /// Create NETS message.
        /// </summary>
        /// <param name="msgType">Message type identifier.</param>
        /// <param name="payload">Byte payload.</param>
        /// <param name="priority">Message priority.</param>
        public NetsMessage(int msgType, byte[] payload, NetsPriority priority)
            : this(msgType, payload, priority, false, false)
        {
        }

        /// <summary>
        /// Create NETS message.
        /// </summary>
        /// <param name="msgType">Message type identifier.</param>
        /// <param name="payload">Byte payload.</param>
        /// <param name="priority">Message priority.</param>
        /// <param name="compressed">Specify if message should be compressed.</param>
        /// <param name="urgent">Select if message is urgent.</param>
        public NetsMessage(int msgType, byte[] payload, NetsPriority priority, bool compressed, bool urgent)
        {
            this.MsgType = msgType;
            this.Priority = priority;
            this.IsCompressed = compressed;
            this.IsUrgent = urgent;
            setData(new ArraySegment<byte>(payload));
        }
        #endregion

        #region Methods
        /// <summary>
        /// Throws after ResetNativeData, and while a stream over the native buffer is still open. A
        /// managed payload gets a new MemoryStream on every call, and those streams are not
        /// tracked.
        /// </summary>
        public Stream GetMessageDataAsStream()
        {
            if (_processed)
                throw NetsException.CreateMessageProcessed();

            if (_activeStream != null)
                throw NetsException.CreateMessageProcessed();
            
            // A native payload is read in place, with no copy, even when a managed copy is already
            // cached.
            return _nativeData == IntPtr.Zero
                ? (Stream)new MemoryStream(DataBuffer.Array, DataBuffer.Offset, DataBuffer.Count)
                : _activeStream = new NetsMessageStream(this);
        }

        private sealed class NetsMessageStream : UnmanagedMemoryStream
        {
            private readonly NetsMessage _message;

            /// <summary>
            /// This constructor gives a read-only stream over exactly the native payload size.
            /// </summary>
            public unsafe NetsMessageStream(NetsMessage message)
                : base((byte*)message._nativeData.ToPointer(), message._nativeDataSize)
            {
                _message = message;
            }
           
            /// <summary>
            /// Clearing the field allows the next GetMessageDataAsStream call. ResetNativeData
            /// relies on this to close the stream before the buffer goes away.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                _message._activeStream = null;
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Create a copy of the message.
        /// </summary>
        /// <returns>NetsMessage.</returns>
        public NetsMessage Clone()
        {
            // Throws after ResetNativeData even if the data was already cached.
            if (_processed)
                throw NetsException.CreateMessageProcessed();
            // Flags carry the priority, urgent and compressed bits. The clone shares the payload
            // array whenever Data returns the message's own array.
            return new NetsMessage(this.MsgType, this.Data, this.Flags);
        }

        Object ICloneable.Clone()
        {
            return Clone();
        }
        #endregion

        #region internal members
        /// <summary>
        /// Shared by every empty payload; with length 0 nothing is ever written to it.
        /// </summary>
        private static readonly Byte[] _emptyBytes = new Byte[0];

        private byte[] getData()
        {
            if (_processed)
                throw NetsException.CreateMessageProcessed();

            // A null pointer and a zero size both give an empty payload.
            if (_nativeData != IntPtr.Zero && _nativeDataSize != 0)
            {
                byte[] data = new byte[_nativeDataSize];
                Marshal.Copy(_nativeData, data, 0, data.Length);
                return data;
            }
            else
            {
                return _emptyBytes;
            }
        }

        private void setData(ArraySegment<byte> buffer)
        {
            _data = buffer;
        }

        #region internal fields
        private int _type;
        
        /// <summary>
        /// Pointer to buffer containing native message data.
        /// </summary>
        private IntPtr _nativeData;
        private Int32 _nativeDataSize;
        private Int32 _flags;
        private Stream _activeStream;

        #endregion
        #endregion

        /// <summary>
        /// The open native stream is disposed first so nothing reads the buffer after release.
        /// After this, GetMessageDataAsStream and Clone throw, and DataBuffer works only if it was
        /// already cached.
        /// </summary>
        internal void ResetNativeData()
        {
            if (_activeStream != null)
            {
                _activeStream.Dispose();
            }
            _processed = true;
            _nativeData = IntPtr.Zero;
            _nativeDataSize = 0;
        }
        /// <summary>
        /// Copies the payload into the caller's buffer of dataSize bytes. The sizes must match
        /// exactly, otherwise CreateWrongPayload is thrown.
        /// </summary>
        internal unsafe void UnsafeFillPayload(int dataSize, void* data)
        {
            if (_nativeData != IntPtr.Zero)
            {
                if (_nativeDataSize != dataSize)
                    throw NetsException.CreateWrongPayload(this);

                int i;

                Int64* x = (Int64*)_nativeData.ToPointer();
                Int64* newData = (Int64*)data;
                // Copies whole 8-byte words first: with dataSize 20, two words cover bytes 0-15.
                for (i = 0; i < dataSize / 8; i++)
                {
                    newData[i] = x[i];
                }
                // Start of the bytes left after the words: 20 - 20 % 8 = 16, so bytes 16-19 are
                // copied one at a time.
                i = dataSize - dataSize % 8;
                for (; i < dataSize; i++) ((byte*)newData)[i] = ((byte*)x)[i];
                return;
            }
            // With no payload, or after ResetNativeData without a cached copy, the payload counts
            // as empty. Only dataSize 0 then passes.
            ArraySegment<byte> tmp = _data ?? new ArraySegment<byte>(_emptyBytes);
            if (tmp.Count != dataSize)
                throw NetsException.CreateWrongPayload(this);
            Marshal.Copy(tmp.Array, tmp.Offset, new IntPtr(data), tmp.Count);
        }
    }

    /// <summary>
    /// NETS message type class.
    /// Defines message type used in NETS library.
    /// </summary>
    public class NetsMsgType
    {
        /// <summary>
        /// Default message type value.
        /// </summary>
        public const int DEFAULT = 0;

        /// <summary>
        /// Minimum message type value.
        /// </summary>
        public const int MIN = 0;

        /// <summary>
        /// Maximum message type value.
        /// </summary>
        public const int MAX = 0xFFFF;

        /// <summary>
        /// The minimal message type that can be used by user.
        /// </summary>
        public const int USER_FIRST = 0;

        /// <summary>
        /// The maximal message type that can be used by user.
        /// </summary>
        public const int USER_LAST = 0xEFFF;

        /// <summary>
        /// Messages which type is equal or greater than this belong to NETS system messages.
        /// </summary>
        public const int NETS_RESERVED = 0xF000;

        /// <summary>
        /// Disconnect all requests.
        /// </summary>
        public const int DISCONNECT_ALL = 0xF100;

        /// <summary>
        /// Authorization request message sent by client in response to NMC_N_AUTHORIZATION_REQUEST.
        /// payload - password (array of user-defined bytes).
        /// </summary>
        public const int NMC_C_AUTHORIZE = 0xF103;

        /// <summary>
        /// Reset session. Blocks further messages from being sent or received until subsequently
        /// released via <see cref="NetsSession.HandleResetSessionAsStub"/> or <see cref="NetsSession.HandleResetSession"/>.
        /// Because session shall not be reset actually, context information, such as Connection ID,
        /// subsystem ID, and Session ID, is retained. Only this stage of resetting session is implemented.
        /// </summary>
        public const int RESET_SESSION = 0xF104;

        /// <summary>
        /// Notification of fact that session is accepted for future processing.
        /// </summary>
        public const int SESSION_ACCEPTED = 0xF201;

        /// <summary>
        /// NMC sends this message to the client when it receives NMC_C_AUTHORIZE message.
        /// This message may contain welcome information or any other AME specific information.
        /// </summary>
        public const int NMC_N_AUTHORIZATION_REQUEST = 0xF202;

        /// <summary>
        /// The notification which it sends when some internal error occurs.
        /// </summary>
        public const int ERROR = 0xF204;

        /// <summary>
        /// Notification that session was reset.
        /// </summary>
        public const int SESSION_WAS_RESET = 0xF205;

        /// <summary>
        /// Request to get the last time message was sent and received.
        /// </summary>
        public const int GET_CONN_INFO = 0xF804;

        /// <summary>
        /// Connection information of a connection (light) NETS connection.
        /// </summary>
        public const int CONN_INFO = 0xF805;

        /// <summary>
        /// Internal time probes.
        /// </summary>
        public const int INTERNAL_TIME_PROBES = 0xF803;

        /// <summary>
        /// Valid types are 0..0xFFFF.
        /// </summary>
        public static bool IsValid(int msgType)
        {
            return msgType >= MIN && msgType <= MAX;
        }

        /// <summary>
        /// Determines whether the specified message type is a system message.
        /// </summary>
        /// <param name="msgType">The message Type identifier.</param>
        public static bool IsSystemMessage(int msgType)
        {
            // System types 0xF000..0xFFFF and user types 0..0xEFFF together split the valid range
            // with no gap or overlap.
            return msgType >= NETS_RESERVED && msgType <= MAX;
        }
        public static bool IsUserMessage(int msgType)
        {
            return msgType >= USER_FIRST && msgType <= USER_LAST;
        }
    }
}
