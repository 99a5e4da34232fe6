using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Domain.DataContract.Communication;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;

namespace QUAREVIA.Framework.Domain.Data.Communication
{
    /// <summary>
    /// Sent by a client application when that client gains (replaces) control of an existing
    /// login session. When one login session acquire control of another, neither the logout control of
    /// the existing session nor the forward control from the existing session are affected.
    /// </summary>
    public class DetachLoginSessionMessage : ISerializable
    {
        /// <summary>
        /// Deserialize is an explicit interface implementation, so the constructor reaches it
        /// through this interface-typed self reference.
        /// </summary>
        private ISerializable _me;
        private uint _replacedRtsSystemKey;
        private int _clientLoginSessionKey;

        private DetachLoginSessionMessage()
        {
            // used to simplify interface implementation checks
            _me = this;
        }

        /// <summary>
        /// Initializes a new instance of the DetachLoginSessionMessage class.
        /// </summary>
        public DetachLoginSessionMessage(uint replacedRtsSystemKey, int clienLoginSessionKey)
            : this()
        {
            _replacedRtsSystemKey = replacedRtsSystemKey;
            _clientLoginSessionKey = clienLoginSessionKey;
        }

        /// <summary>
        /// Deserializes a message from a version X message in the serialized form held in the reader. The messages must
        /// contain only the data public to the version X message specification; that is, any proprietary data
        /// on the wire is not intended to be serialized as part of this data type. 
        /// </summary>
        public DetachLoginSessionMessage(byte version, IBitReader reader)
            : this()
        {
            // This runs through _me, which the private constructor sets before this line.
            _me.Deserialize(version, reader);
        }

        /// <summary>
        /// Gets the server instance key of the server system that is disconnecting.
        /// </summary>
        public uint ReplacedRtsSystemKey
        {
            get { return _replacedRtsSystemKey; }
        }

        /// <summary>
        /// Gets a logon session key assigned by the client system that is sending this DesignateControl
        /// message. Must be non-zero and unique for each request.
        /// </summary>
        public int ClientLoginSessionKey
        {
            // This value is only stored and sent; the non-zero and uniqueness rule in the summary
            // is not checked here.
            get { return _clientLoginSessionKey; }
        }

        /// <summary>
        /// Returns a pretty printed string representing this message instance.
        /// </summary>
        public override string ToString()
        {
            return string.Format("DetachLoginSessionMessage: " +
                                 "ReplacedRtsSystemKey={0}, " +
                                 "ClientLoginSessionKey={1}",
                                 _replacedRtsSystemKey,
                                 _clientLoginSessionKey);
        }

        /// <summary>
        /// Gets a stream of bits that represents serialized interpretation of the message that uses the requested
        /// serialization version. This message must contain public API data only (i.e. all data that
        /// is non-proprietary). Outside of QUAREVIA, this method is of limited utility.
        /// </summary>
        IBitWriter ISerializable.Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            // The version is ignored, so every version has the same two-field layout.
            serialize(version, writer);
            return writer;
        }

        private void serialize(byte version, IBitWriter writer)
        {
            // The key is widened to an unsigned varbyte and the session key to a signed varbyte.
            // deserialize must read the same two fields in the same order.
            writer.WriteVarByteULong(_replacedRtsSystemKey);
            writer.WriteVarByteLong(_clientLoginSessionKey);
        }

        /// <summary>
        /// Initializes this message from the serialized form held in the reader using the version specified.
        /// This method is intended for QUAREVIA internal use and generally is not useful outside of QUAREVIA.
        /// </summary>
        void ISerializable.Deserialize(byte version, IBitReader reader)
        {
            deserialize(version, reader);
        }

        private void deserialize(byte version, IBitReader reader)
        {
            // The casts narrow the values back to the field types. This pairs with the widening in
            // serialize.
            _replacedRtsSystemKey = (uint)reader.ReadVarByteULong();
            _clientLoginSessionKey = (int)reader.ReadVarByteLong();
        }
    }
}
