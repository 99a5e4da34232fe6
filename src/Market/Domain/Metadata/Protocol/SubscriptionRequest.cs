/*
 * Request to subscribe to one entity, holding its id, subscription level, metadata type and which
 * metadata to return. The public constructor rejects negative ids through checkValid, while the
 * reader constructor fills the fields through Deserialize without that check. Serialize writes the
 * level and the id, aligns to a byte boundary, then writes the type and return options.
 * Deserialize reads the last two only when bits remain after alignment, so a payload ending at the
 * id is still accepted.
 */
using System;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    public sealed class SubscriptionRequest : ISerializable
    {
        private SubscriptionLevel _subscriptionLevel;
        private MetadataType _entityType;
        private ReturnMetadataFor _returnMetadata;
        /// <summary>
        /// Starts at -1; in the reader constructor it is overwritten by the value read.
        /// </summary>
        private int _entityId = -1;

        public SubscriptionRequest(int entityId, SubscriptionLevel subscriptionLevel,
            MetadataType entityType, ReturnMetadataFor returnMetadata)
        {
            _entityId = entityId;
            _subscriptionLevel = subscriptionLevel;
            _entityType = entityType;
            _returnMetadata = returnMetadata;

            // Validation runs after every field is assigned; when it throws, the caller gets no
            // constructed object.
            checkValid();
        }

        public SubscriptionRequest(byte version, IBitReader protocolObjectReader)
        {
            Deserialize(version, protocolObjectReader);
        }

        #region Properties
        public int EntityId
        {
            get { return _entityId; }
        }

        public SubscriptionLevel SubscriptionLevel
        {
            get { return _subscriptionLevel; }
        }

        public MetadataType EntityType
        {
            get { return _entityType; }
        }

        public ReturnMetadataFor ReturnMetadata
        {
            get { return _returnMetadata; }
        }
        #endregion
        #region Serialization
        public IBitWriter Serialize(byte version)
        {
            // Order is level, id, alignment to a byte boundary, then type and return options, and
            // Deserialize must align at the same point before testing AvailableBits. The int id
            // goes through an unsigned var-byte and is cast back to int on reading.
            var writer = new BitWriter();
            ((IBitWriter) writer).WriteByte((byte)_subscriptionLevel);
            ((IBitWriter) writer).WriteVarByteULong((ulong)_entityId);
            ((IBitWriter)writer).Align();
            ((IBitWriter) writer).WriteByte((byte)_entityType);
            ((IBitWriter) writer).WriteVarByteULong((uint)_returnMetadata);

            return writer;
        }

        public void Deserialize(byte version, IBitReader protocolObjectReader)
        {
            _subscriptionLevel = (SubscriptionLevel) protocolObjectReader.ReadByte();
            _entityId = (int) protocolObjectReader.ReadVarByteULong();
            protocolObjectReader.Align();
            // When nothing follows the aligned id, the entity type and return options keep their
            // zero enum values.
            if (protocolObjectReader.AvailableBits > 0)
            {
                _entityType = (MetadataType) protocolObjectReader.ReadByte();
                _returnMetadata = (ReturnMetadataFor) protocolObjectReader.ReadVarByteULong();
            }
        }
        #endregion

        private void checkValid()
        {
            // Zero passes; only negative ids throw.
            if(_entityId < 0 )
            { 
                throw new InvalidOperationException("EntityId must be a positive number.");
            }
        }

        #region ToString
        public override string ToString()
        {
            return new ToStringUtility(typeof(SubscriptionRequest))
                .Append("EntityId", EntityId)
                .Append("SubscriptionLevel", SubscriptionLevel)
                .Append("EntityType", EntityType)
                .Append("ReturnMetadata", ReturnMetadata)
                .ToString();
        }

        #endregion

        #region Equals

        /// <summary>
        /// Reference equality short-circuits first; otherwise all four properties must match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj)
                return true;
            var other = obj as SubscriptionRequest;
            if (other == null)
                return false;
            if (EntityId != other.EntityId)
                return false;
            if (SubscriptionLevel != other.SubscriptionLevel)
                return false;
            if (EntityType != other.EntityType)
                return false;
            if (ReturnMetadata != other.ReturnMetadata)
                return false;
            return true;
        }
        #endregion
    }
}
