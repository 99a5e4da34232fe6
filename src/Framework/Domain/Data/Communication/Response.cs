/*
 * Wraps a serializable result of type TData in a response message that answers a given request.
 * When built from a request, it copies the request's dialogue header through DialogueBase. It also
 * stores the request's originator system id and message id, which Serialize writes after the base
 * header and before the result's own bytes. GetKey forms its key from those stored ids in the same
 * "system.message" form that Request uses, so a response yields the same key as the request it
 * answers. Deserialization reads the fields in the same order and builds TData by reflection on
 * each call.
 */
using System;
using System.Reflection;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Domain.DataContract.Communication;

namespace QUAREVIA.Framework.Domain.Data.Communication
{
    public sealed class Response<TData> : DialogueBase, IResponseMessage
        where TData : ISerializable
    {
        private TData _responseResult;
        private uint _requestMessageId;
        private int _requestSystemId;

        public Response(IRequestMessage originalRequest, TData responseData) : base(originalRequest)
        {
            // OriginatorSystemId has a public setter, but these copies have none, so GetKey keeps
            // pointing at the original request.
            _requestMessageId = originalRequest.MessageId;
            _requestSystemId = originalRequest.OriginatorSystemId;
            // The constructor stores responseData as given; only the ResponseResult setter checks
            // it for null.
            _responseResult = responseData;
        }

        public Response(byte serializationVersion, IBitReader reader)
            : base(serializationVersion, reader)
        {
            deserialize(serializationVersion, reader);
        }

        #region IDialogueMessage members
        public override object GetKey()
        {
            // Example: a response to a request from system 7 with message id 42 has the key
            // "7.42", equal to that request's own key.
            return string.Format("{0}.{1}", _requestSystemId, _requestMessageId);
        }

        #endregion

        /// <summary>
        /// Gets the message ID of the request message for which this response was generated.
        /// </summary>
        public uint RequestMessageId
        {
            get { return _requestMessageId; }
        }

        /// <summary>
        /// Gets the system ID of the application which originated the request for which this response was generated.
        /// </summary>
        public int RequestSystemId
        {
            get { return _requestSystemId; }
        }

        /// <summary>
        /// Gets or sets the result data related to the response.
        /// </summary>
        public TData ResponseResult
        {
            get { return _responseResult; }
            set
            {
                QUAREVIAUtils.VerifyArgumentNotNull(value, "value (ResponseResult)");
                _responseResult = value;
            }
        }

        #region ISerializable members
        public override void Deserialize(byte serializationVersion, IBitReader reader)
        {
            // The base header is read first, then the request ids and the result, in the order
            // Serialize writes them.
            base.Deserialize(serializationVersion, reader);
            deserialize(serializationVersion, reader);
        }

        public override IBitWriter Serialize(byte serializationVersion)
        {
            IBitWriter writer = base.Serialize(serializationVersion);

            // Both ids use the same 32-bit widths as the originator id and message id in the base
            // header.
            writer.WriteUInt((uint)_requestSystemId, CommunicationWidths.ORIGINATOR_SYSTEM_ID);
            writer.WriteUInt(_requestMessageId, CommunicationWidths.ORIGINATOR_MESSAGE_ID);

            IBitWriter responseWriter = _responseResult.Serialize(serializationVersion);
            // The result bytes carry no length, so they must come last; deserialize lets TData's
            // constructor read them from the shared reader.
            writer.WriteByteArray(responseWriter.Bytes);
            return writer;
        }

        #endregion

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }

            var rhs = obj as Response<TData>;
            if (rhs == null)
            {
                return false;
            }

            // Equality is the base comparison plus the result, through object.Equals; the stored
            // request ids are not compared.
            if (!Equals(_responseResult, rhs._responseResult))
            {
                return false;
            }

            return true;
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(Response<TData>))
                .AppendBase(base.ToString())
                .Append("RequestSystemId", _requestSystemId)
                .Append("RequestMessageId", _requestMessageId)
                .Append("InnerData", _responseResult)
                .ToString();
        }

        private void deserialize(byte serializationVersion, IBitReader reader)
        {
            _requestSystemId = (int)reader.ReadUInt(CommunicationWidths.ORIGINATOR_SYSTEM_ID);
            _requestMessageId = reader.ReadUInt(CommunicationWidths.ORIGINATOR_MESSAGE_ID);

            // Assumption here is that the data type created is defined with a constructor of the signature:
            //   (byte, IBitReader)
            // This constructor is assumed to deserialize the data type from the given reader using the given
            // serialization version.
            ConstructorInfo constructor = typeof(TData).GetConstructor(new Type[] { typeof(byte), typeof(IBitReader) });
            // Unlike in Request, the constructor is looked up on every deserialization, so a TData
            // without (byte, IBitReader) fails here with InvalidOperationException rather than at
            // type initialization.
            if (constructor == null)
            {
                throw new InvalidOperationException(
                    string.Format("Specified message {0} does not have a valid constructor (byte, IBitReader).", typeof(TData)));
            }

            try
            {
                _responseResult = (TData)constructor.Invoke(new object[] {serializationVersion, reader});
            }
            catch (Exception e)
            {
                // Exceptions from the reflected constructor arrive wrapped in
                // TargetInvocationException; it is logged with the type and rethrown unchanged.
                Log.Error(e, "Error occurred during deserializing message type {0}.", typeof(TData));
                throw;
            }
        }
    }
}
