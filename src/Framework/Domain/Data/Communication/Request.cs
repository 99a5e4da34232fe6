/*
 * Wraps a serializable payload of type TData in a request message. The message carries the
 * dialogue header from DialogueBase plus the client's ROM number and a login session token.
 * Serialize writes the base header, then the ROM number and the token, then the payload's own
 * bytes last. Deserialization reads the same fields in that order and builds TData by calling its
 * (byte, IBitReader) constructor through reflection. That constructor is looked up once per closed
 * generic type in the static constructor.
 */
using System;
using System.Reflection;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Domain.DataContract.Communication;

namespace QUAREVIA.Framework.Domain.Data.Communication
{
    public sealed class Request<TData> : DialogueBase, IRequestMessage where TData : ISerializable
    {
        private static readonly ConstructorInfo _constructorForDeserialize;

        private TData _requestData;
        private int _clientROM;
        private Guid _loginSessionToken;

        /// <summary>
        /// Runs once per closed type Request&lt;TData&gt;. An exception thrown here surfaces as
        /// TypeInitializationException on first use of that type, so a TData without the (byte,
        /// IBitReader) constructor fails early rather than at its first deserialization.
        /// </summary>
        static Request()
        {
            Type type = typeof(TData);
            if (type.IsInterface || type.IsAbstract)
            {
                // Interfaces and abstract types cannot be constructed, so the cached constructor
                // stays null for them and deserialize has no constructor to invoke.
                return;
            }

            _constructorForDeserialize = type.GetConstructor(new Type[] { typeof(byte), typeof(IBitReader) });
            if (_constructorForDeserialize == null)
            {
                throw new InvalidOperationException(
                    string.Format("Specified message {0} does not have a valid constructor (byte, IBitReader).", typeof(TData)));
            }
        }

        public Request(int systemId, int clientROM, Guid loginSessionToken, TData requestData)
            : base(systemId)
        {
            initialize(clientROM, loginSessionToken, requestData);
        }

        public Request(int clientROM, Guid loginSessionToken, TData requestData, IRequestMessage originalRequest)
            : base(originalRequest)
        {
            initialize(clientROM, loginSessionToken, requestData);
        }

        public Request(byte serializationVersion, IBitReader reader)
            : base(serializationVersion, reader)
        {
            deserialize(serializationVersion, reader);
        }

        #region IDialogueMessage members
        public override object GetKey()
        {
           // Example: OriginatorSystemId 7 and MessageId 42 give the key "7.42".
           return string.Format("{0}.{1}", OriginatorSystemId, MessageId);
        }

        #endregion

        public int ClientROM
        {
            get { return _clientROM; }
        }

        public Guid LoginSessionToken
        {
            get { return _loginSessionToken; }
        }

        public TData DataToSend
        {
            get { return _requestData; }
            set
            {
                QUAREVIAUtils.VerifyArgumentNotNull(value, "value (DataToSend)");
                _requestData = value;
            }
        }

        #region ISerializable members
        public override IBitWriter Serialize(byte serializationVersion)
        {
            IBitWriter writer = base.Serialize(serializationVersion);
            writer.WriteUInt((uint)_clientROM, CommunicationWidths.LOGIN_SESSION_KEY);
            writer.WriteCountedByteArray(_loginSessionToken.ToByteArray());
            // The payload bytes are appended without a length, so they must come last; on reading,
            // TData's constructor consumes them from the same reader.
            writer.WriteByteArray(_requestData.Serialize(serializationVersion).Bytes);
            return writer;
        }

        public override void Deserialize(byte serializationVersion, IBitReader reader)
        {
            // Base header fields come first on the wire, so the base reader must run before this
            // class's fields are read.
            base.Deserialize(serializationVersion, reader);
            deserialize(serializationVersion, reader);
        }
        #endregion

        public override bool Equals(object obj)
        {
            // Base equality compares the originator id, the message id and the response chain.
            // Below, only the payload is added, through object.Equals; ClientROM and
            // LoginSessionToken are not compared.
            if (!base.Equals(obj))
            {
                return false;
            }

            var rhs = obj as Request<TData>;
            if (rhs == null)
            {
                return false;
            }

            if (!Equals(DataToSend, rhs.DataToSend))
            {
                return false;
            }

            return true;
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(Request<TData>))
                .AppendBase(base.ToString())
                .Append("ClientROM", _clientROM)
                .Append("LoginSessionToken", _loginSessionToken)
                .Append("InnerData", _requestData)
                .ToString();
        }

        public override int GetHashCode()
        {
            // A constant hash is consistent with Equals whatever Equals compares, but it makes
            // every instance hash alike.
            return 0;
        }

        private void initialize(int clientROM, Guid loginSessionToken, TData requestData)
        {
            // Both construction paths check for a null payload here, just as the DataToSend setter
            // does.
            QUAREVIAUtils.VerifyArgumentNotNull(requestData, "requestData");
            _clientROM = clientROM;
            _loginSessionToken = loginSessionToken;
            _requestData = requestData;
        }

        private void deserialize(byte serializationVersion, IBitReader reader)
        {
            _clientROM = (int)reader.ReadUInt(CommunicationWidths.LOGIN_SESSION_KEY);
            // Guid(byte[]) expects exactly the 16 bytes that ToByteArray produced in Serialize and
            // throws ArgumentException for any other length.
            _loginSessionToken = new Guid(reader.ReadCountedByteArray());

            try
            {
                _requestData = (TData)_constructorForDeserialize.Invoke(
                    new object[] {serializationVersion, reader});
            }
            catch (Exception e)
            {
                // Reflection wraps exceptions from the constructor in TargetInvocationException;
                // it is logged together with the TData type and rethrown with its original stack.
                Log.Error(e, "Error occurred during deserializing message type {0}.", typeof(TData));
                throw;
            }
        }
    }
}
