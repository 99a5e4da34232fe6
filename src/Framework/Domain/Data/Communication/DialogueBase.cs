using System.Collections.Generic;
using System.Threading;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Domain.DataContract.Communication;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;

namespace QUAREVIA.Framework.Domain.Data.Communication
{
    public abstract class DialogueBase : IDialogueMessage
    {
        // Instance fields
        private int _originatorSystemId;
        private uint _messageId;
        /// <summary>
        /// The top of the stack is the most recently added route. ToArray returns the top element
        /// first.
        /// </summary>
        private Stack<int> _responseChain = new Stack<int>();

        // Static fields
        private static int _lastMessageId;

        protected DialogueBase(int systemId)
        {
            _originatorSystemId = systemId;
            // The first message gets 1. After int.MaxValue, the counter wraps negative, and the
            // uint cast carries on at 2147483648.
            _messageId = (uint)Interlocked.Increment(ref _lastMessageId);
        }

        protected DialogueBase(IDialogueMessage originalRequest)
        {
            _originatorSystemId = originalRequest.OriginatorSystemId;
            // A message built from a request reuses its originator and message id, so GetKey can
            // pair them.
            _messageId = originalRequest.MessageId;

            // Do this in this order so that reading from left-to-right we see the current element with new entries
            // following. 
            for (int i = originalRequest.ResponseChain.Length - 1; i >= 0; i--)
            {
                _responseChain.Push(originalRequest.ResponseChain[i]);
            }
        }

        public abstract object GetKey();

        /// <summary>
        /// Deserializes a messages from a version X message in the serialized form held in the reader. The messages must
        /// contain only the data public to the version X message specification; that is, any proprietary data
        /// on the wire is not intended to be serialized as part of this data type. 
        /// </summary>
        public DialogueBase(byte serializationVersion, IBitReader reader)
        {
            // This calls the private deserialize, not the virtual Deserialize. Derived
            // constructors then read their own fields after these ones.
            deserialize(serializationVersion, reader);
        }

        #region IIdentifiable members

        public int OriginatorSystemId
        {
            get { return _originatorSystemId; }
            set { _originatorSystemId = value; }
        }

        public uint MessageId
        {
            get { return _messageId; }
        }

        #endregion

        #region IDialogueMessage members

        public int[] ResponseChain
        {
            // This returns a copy; changing the array does not change the chain.
            get { return _responseChain.ToArray(); }
        }

        public ulong ReceiveTime { get; set; }
        public System.DateTime ReceiveTimeUtc { get; set; }
        public int ProcessingTimeMetric { get; set; }

        public void AddResponseRoute(int clientROM)
        {
            _responseChain.Push(clientROM);
        }

        public int GetResponseRoute()
        {
            if (_responseChain.Count == 0)
            {
                throw new NoResponseRouteException("Trying to access an empty response chain. Message: " + this);
            }

            return _responseChain.Peek();
        }

        public int PopResponseRoute()
        {
            if (_responseChain.Count == 0)
            {
                throw new NoResponseRouteException("Trying to access an empty response chain. Message: " + this);
            }

            return _responseChain.Pop();
        }

        public bool HasResponseRoute()
        {
            return _responseChain.Count > 0;
        }

        #endregion

        #region ISerializable members
        /// <summary>
        /// Initializes this base message from the serialized form held in the reader using the version specified.
        /// </summary>
        public virtual void Deserialize(byte serializationVersion, IBitReader reader)
        {
            deserialize(serializationVersion, reader);
        }

        /// <summary>
        /// Gets a stream of bits that represents serialized interpretation of the message that uses the requested
        /// serialization version. This message must contain public API data only (i.e. all data that
        /// is non-proprietary). Outside of QUAREVIA, this method is of limited utility.
        /// </summary>
        public virtual IBitWriter Serialize(byte serializationVersion)
        {
            IBitWriter writer = new BitWriter();
            writer.WriteUInt((uint)_originatorSystemId, CommunicationWidths.ORIGINATOR_SYSTEM_ID);

            // Every version falls through, so all versions share one layout.
            switch (serializationVersion)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                default:
                    break;
            }

            writer.WriteUInt(_messageId, CommunicationWidths.ORIGINATOR_MESSAGE_ID);
            // The count is a single byte, so the chain must hold at most 255 routes to round-trip.
            writer.WriteByte((byte)_responseChain.Count);

            var responseChain = _responseChain.ToArray();
            // The bottom element is written first, so the reader's pushes leave the original top
            // on top.
            for (int i = _responseChain.Count - 1; i >= 0; i--)
			{
                writer.WriteVarByteLong(responseChain[i]);
			}
                
            return writer;
        }

        private void deserialize(byte serializationVersion, IBitReader reader)
        {
            _originatorSystemId = (int)reader.ReadUInt(CommunicationWidths.ORIGINATOR_SYSTEM_ID);

            switch (serializationVersion)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                default:
                    break;
            }

            _messageId = reader.ReadUInt(CommunicationWidths.ORIGINATOR_MESSAGE_ID);
            uint respontoRouteCount = reader.ReadByte();
            while (respontoRouteCount-- > 0)
            {
                _responseChain.Push((int)reader.ReadVarByteLong());
            }
        }
        #endregion

        public override string ToString()
        {
            return new ToStringUtility(typeof(DialogueBase))
                .Append("OriginatorSystemId", _originatorSystemId)
                .Append("MessageId", _messageId)
                .Append("ResponseChain", _responseChain)
                .ToString();
        }

        public override bool Equals(object obj)
        {
            var message = obj as DialogueBase;
            if (message == null)
            {
                return false;
            }

            if (_originatorSystemId != message._originatorSystemId)
            {
                return false;
            }

            if (_messageId != message._messageId)
            {
                return false;
            }

            // Chains must match in order as well as in content.
            int[] chainHere = _responseChain.ToArray();
            System.Array chainThere = message._responseChain.ToArray();
            if (!ArrayUtil.ArrayEquals(chainHere, chainThere))
            {
                return false;
            }
            return true;
        }
    }
}
