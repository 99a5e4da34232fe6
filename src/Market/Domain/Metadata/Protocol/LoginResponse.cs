/*
 * Login reply that carries only an instrument resolution error level, written and read as a single
 * byte. Equality compares that level alone.
 */
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;
using System.Xml.Serialization;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    public sealed class LoginResponse : XmlSerializableResponseBase, ISerializable
    {
        private InstrumentResolutionErrorLevel _errorLevel;

        public LoginResponse(InstrumentResolutionErrorLevel errorLevel)
        {
            _errorLevel = errorLevel;
        }

        public LoginResponse(byte version, IBitReader protocolObjectReader)
        {
            Deserialize(version, protocolObjectReader);
        }

        public InstrumentResolutionErrorLevel ErrorLevel
        {
            get { return _errorLevel; }
        }

        public IBitWriter Serialize(byte version)
        {
            BitWriter writer = new BitWriter();
            // The enum is narrowed to a byte, so its values must fit in 0 to 255 for Deserialize
            // to get the same level back.
            writer.WriteByte((byte)ErrorLevel);
            return writer;
        }

        public void Deserialize(byte version, IBitReader reader)
        {
            // The byte is cast straight to the enum, and Deserialize does no range check of its
            // own before storing it.
            _errorLevel = (InstrumentResolutionErrorLevel)reader.ReadByte();
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(LoginResponse))
                .Append("ErrorLevel", ErrorLevel)
                .ToString();
        }

        public override bool Equals(object obj)
        {
            if (this == obj) return true;
            LoginResponse other = obj as LoginResponse;
            if (other == null)
            {
                return false;
            }
            if (ErrorLevel != other.ErrorLevel)
            {
                return false;
            }
            return true;
        }
    }
}
