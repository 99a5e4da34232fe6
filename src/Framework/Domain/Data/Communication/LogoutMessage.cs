using System;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Domain.DataContract.Communication;

namespace QUAREVIA.Framework.Domain.Data.Communication
{
    /// <summary>
    /// Exists only to graciously terminate a login session.
    /// </summary>
    public sealed class LogoutMessage : ISerializable
    {
        private int _clientROM;
        private Guid _loginSessionToken;

        public LogoutMessage(int clientROM, Guid loginSessionToken)
        {
            _clientROM = clientROM;
            _loginSessionToken = loginSessionToken;
        }

        /// <summary>
        /// Deserializes a messages from a version X message in the serialized form held in the reader. The messages must
        /// contain only the data public to the version X message specification; that is, any proprietary data
        /// on the wire is not intended to be serialized as part of this data type. 
        /// </summary>
        public LogoutMessage(byte serializationVersion, IBitReader reader)
        {
            // The version is ignored; every version has the same layout.
            Deserialize(serializationVersion, reader);
        }

        public int ClientROM
        {
            get { return _clientROM; }
        }

        public Guid LoginSessionToken
        {
            get { return _loginSessionToken; }
        }

        #region ISerializable members
        public IBitWriter Serialize(byte serializationVersion)
        {
            IBitWriter writer = new BitWriter();
            // ClientROM uses the LOGIN_SESSION_KEY width (32 bits), and Deserialize must read with
            // that width.
            writer.WriteUInt((uint)_clientROM, CommunicationWidths.LOGIN_SESSION_KEY);
            // Guid.ToByteArray gives 16 bytes, which are written with a length prefix.
            writer.WriteCountedByteArray(_loginSessionToken.ToByteArray());
            return writer;
        }

        public void Deserialize(byte serializationVersion, IBitReader reader)
        {
            _clientROM = (int)reader.ReadUInt(CommunicationWidths.LOGIN_SESSION_KEY);
            // new Guid(byte[]) throws ArgumentException unless exactly 16 bytes were read.
            _loginSessionToken = new Guid(reader.ReadCountedByteArray());
        }
        #endregion

        public override string ToString()
        {
            return new ToStringUtility(typeof(LogoutMessage))
                .Append("ClientROM#", ClientROM)
                .Append("LoginSessionToken", LoginSessionToken)
                .ToString();
        }
    }
}
