/*
 * Response to a SubscriptionRequest carrying the subscription level, an error level, the entity id
 * copied from the request and optional metadata. Serialize writes the two levels and the id,
 * aligns, then writes a presence flag followed, when metadata is present, by its bytes as a
 * counted array. Deserialize reads in the same order and treats both a false flag and a payload
 * that ends after alignment as "no metadata".
 */
using System.Xml.Serialization;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    public sealed class SubscriptionResponse : XmlSerializableResponseBase, ISerializable
    {
        private SubscriptionLevel _level;
        private SubscriptionErrorLevel _errorLevel;
        private int _entityId;
        private MetadataContainer _metadata;

        public SubscriptionResponse(SubscriptionLevel level, SubscriptionErrorLevel errorLevel,
            SubscriptionRequest request, MetadataContainer metadata)
        {
            _level = level;
            _errorLevel = errorLevel;
            // Only the request's id is kept, not the request itself; a null request throws here.
            _entityId = request.EntityId;
            _metadata = metadata;
        }

        public SubscriptionResponse(byte version, IBitReader protocolObjectReader)
        {
            Deserialize(version, protocolObjectReader);
        }

        #region Properties

        public SubscriptionLevel Level
        {
            get { return _level; }
        }

        public SubscriptionErrorLevel ErrorLevel
        {
            get { return _errorLevel; }
        }

        /// <summary>
        /// Marks EntityId for XmlSerializer to emit as an XML attribute instead of a child element.
        /// </summary>
        [XmlAttribute]
        public int EntityId
        {
            get { return _entityId; }
        }

        public MetadataContainer Metadata
        {
            get { return _metadata; }
        }
        #endregion
        #region Serialization
        public IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            writer.WriteByte((byte) _level);
            writer.WriteByte((byte) _errorLevel);
            // The int id goes out as an unsigned var-byte and is cast back to int on reading.
            writer.WriteVarByteULong((ulong) _entityId);
            writer.Align();
            if(_metadata != null)
            {
                // The boolean tells the reader whether metadata is present without relying on
                // remaining bits.
                writer.WriteBool(true);
                writer.WriteCountedByteArray(_metadata.Serialize(version).Bytes);    
            }
            else
            {
                writer.WriteBool(false);
            }
            
            return writer;
        }

        public void Deserialize(byte version, IBitReader protocolObjectReader)
        {
            _level = (SubscriptionLevel) protocolObjectReader.ReadByte();
            _errorLevel = (SubscriptionErrorLevel) protocolObjectReader.ReadByte();
            _entityId = (int) protocolObjectReader.ReadVarByteULong();
            // Reset first so a reused instance does not keep metadata from an earlier read when
            // the flag is false or absent.
            _metadata = null;
            protocolObjectReader.Align();
            // Payloads ending at the aligned id carry no presence flag and are read as having no
            // metadata.
            if (protocolObjectReader.AvailableBits > 0)
            {
                if (protocolObjectReader.ReadBool())
                {
                    // The counted reader confines MetadataContainer to its own bytes.
                    _metadata = new MetadataContainer(version, protocolObjectReader.GetCountedReader());    
                }
            }
            
        }
        #endregion

        #region ToString
        public override string ToString()
        {
            return new ToStringUtility(typeof(SubscriptionResponse))
                .Append("Level", Level)
                .Append("ErrorLevel", ErrorLevel)
                .Append("EntityId", EntityId)
                .Append("Metadata", Metadata)
                .ToString();
        }
        #endregion

        #region Equals

        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }
            SubscriptionResponse other = obj as SubscriptionResponse;
            if (other == null)
            {
                return false;
            }
            if (Level != other.Level)
            {
                return false;
            }
            if (ErrorLevel != other.ErrorLevel)
            {
                return false;
            }
            if (EntityId != other.EntityId)
            {
                return false;
            }
            // The static object.Equals treats two null containers as equal and otherwise calls the
            // container's Equals.
            if (!Equals(Metadata, other.Metadata))
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
