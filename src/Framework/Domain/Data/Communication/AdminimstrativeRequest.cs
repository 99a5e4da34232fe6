/*
 * Carries an administrative command for a system, with a timestamp, and converts it to and from a
 * bit stream. Instances come either from the three-value constructor or directly from a reader,
 * and both paths end with the same three fields set. Serialize and the reader constructor share
 * the private serialize and deserialize pair. The wire layout is therefore defined once and read
 * back in the order it is written.
 */
using System;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Framework.Domain.Data.Communication
{
    public class AdministrativeRequest : ISerializable
    {
        private int _systemId;
        private UInt64 _timestamp;
        private AdministrativeCommand _command;
        public AdministrativeRequest(int systemId, AdministrativeCommand command, UInt64 timestamp)
        {
            _systemId = systemId;
            _command = command;
            _timestamp = timestamp;
        }
        public AdministrativeRequest(byte version, IBitReader reader)
        {
            deserialize(version, reader);
        }

        public int SystemId { get { return _systemId; } }
        public UInt64 Timestamp { get { return _timestamp; } }
        public AdministrativeCommand Command { get { return _command; } }
        /// <summary>
        /// Two requests are equal when system id, command and timestamp all match; null or any
        /// other type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(ReferenceEquals(this, obj)) 
                return true;
            AdministrativeRequest request = obj as AdministrativeRequest;
            return request != null && request.SystemId == SystemId && request.Command == Command && request.Timestamp == Timestamp;
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof (AdministrativeRequest))
                .Append("SystemID", _systemId)
                .Append("Timestamp", _timestamp)
                .Append("Command", Command.ToString())
                .ToString();
        }

        /// <summary>
        /// Returns a new writer holding only this request, so the caller can append to it or send
        /// it on its own.
        /// </summary>
        public virtual IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            serialize(version, writer);
            return writer;
        }

        public virtual void Deserialize(byte version, IBitReader reader)
        {
            deserialize(version, reader);
        }


        /// <summary>
        /// Layout: the system id in ORIGINATOR_SYSTEM_ID bits, then the timestamp in TIMESTAMP
        /// bits, then the command as one byte. The version argument does not change the layout
        /// here. deserialize must read the fields in exactly this order.
        /// </summary>
        private void serialize(byte version, IBitWriter writer)
        {
            writer.WriteULong((UInt64)_systemId, CommunicationWidths.ORIGINATOR_SYSTEM_ID);
            writer.WriteULong(Timestamp, CommunicationWidths.TIMESTAMP);
            writer.WriteByte((byte)Command);
        }

        private void deserialize(byte version, IBitReader reader)
        {
            _systemId = (int)reader.ReadULong(CommunicationWidths.ORIGINATOR_SYSTEM_ID);
            _timestamp = reader.ReadULong(CommunicationWidths.TIMESTAMP);
            _command = (AdministrativeCommand)reader.ReadByte();
        }
    }
}
