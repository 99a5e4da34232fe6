/*
 * Carries the result code that an administrative request produced for a system, and converts it to
 * and from a bit stream. The layout is the system id in ORIGINATOR_SYSTEM_ID bits followed by the
 * code as one byte. That is the same prefix an AdministrativeRequest uses, but without the
 * timestamp.
 */
using System;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Framework.Domain.Data.Communication
{
    public class AdministrativeResponse : ISerializable
    {
        private int _systemId;
        private AdministrativeResponseCode _errorCode;
        public int SystemId { get { return _systemId; } }
        public AdministrativeResponseCode ErrorCode { get { return _errorCode; } }
        public AdministrativeResponse(int systemId, AdministrativeResponseCode errorCode)
        {
            _systemId = systemId;
            _errorCode = errorCode;
        }
        public AdministrativeResponse(byte version, IBitReader reader)
        {
            deserialize(version, reader);
        }
        /// <summary>
        /// Writes the fields inline rather than through a shared helper. Any change to order or
        /// widths here must be mirrored in deserialize below.
        /// </summary>
        public virtual IBitWriter Serialize(byte version)
        {
            BitWriter writer = new BitWriter();
            writer.WriteULong((UInt64)_systemId, CommunicationWidths.ORIGINATOR_SYSTEM_ID);
            writer.WriteByte((byte)_errorCode);
            return writer;
        }
        public virtual void Deserialize(byte version, IBitReader reader)
        {
            deserialize(version, reader);
        }

        public override bool Equals(object obj)
        {
            if(ReferenceEquals(this, obj)) 
                return true;
            AdministrativeResponse response = obj as AdministrativeResponse;
            return response != null && response.SystemId == SystemId && response.ErrorCode == ErrorCode;
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof (AdministrativeResponse))
                .Append("SystemID", _systemId)
                .Append("ErrorCode", _errorCode.ToString())
                .ToString();
        }
        public void deserialize(byte version, IBitReader reader)
        {
            // Reads the fields in the order Serialize wrote them; the byte is cast to the enum as
            // it stands.
            _systemId = (int) reader.ReadULong(CommunicationWidths.ORIGINATOR_SYSTEM_ID);
            _errorCode = (AdministrativeResponseCode) reader.ReadByte();
        }
    }
}
