/*
 * Carries one change to an instrument list entry: the id of the updated instrument, the symbol
 * prefix keys it moves from and to, and a MetadataContainer with the related metadata. It is built
 * either directly, where the container is checked against the id, or from a reader. Serialize and
 * Deserialize use the same field order: three var-byte integers, then the container as a
 * length-prefixed byte block. Equality compares all four parts, the container by its own Equals.
 */
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    public class InstrumentListItemUpdate : ISerializable
    {
        private MetadataContainer _metadataContainer;
        private int _newSymbolPrefixKey;
        private int _oldSymbolPrefixKey;
        private int _updatedInstrumentId;

        /// <summary>
        /// The container must not be null, since the check reads its Instruments. An empty
        /// container passes the check. A non-empty one must hold the updated instrument's id, so an
        /// update with id 7 and a container holding only id 3 fails.
        /// </summary>
        public InstrumentListItemUpdate(MetadataContainer metadataContainer, int updatedInstrumentId, int oldSymbolPrefixKey, int newSymbolPrefixKey)  
        {
            _oldSymbolPrefixKey = oldSymbolPrefixKey; 
            _newSymbolPrefixKey = newSymbolPrefixKey;
            _updatedInstrumentId = updatedInstrumentId;
            _metadataContainer = metadataContainer;
            QUAREVIAUtils.Verify(_metadataContainer.Instruments.Count == 0 || _metadataContainer.Instruments.ContainsKey(_updatedInstrumentId),
                            "MetadataContainer does not contain updated instrument");
        }

        public InstrumentListItemUpdate(byte version, IBitReader protocolObjectReader)
        {
            Deserialize(version, protocolObjectReader);
        }

        public void Deserialize(byte version, IBitReader reader)
        {
            _updatedInstrumentId = (int)reader.ReadVarByteLong();
            _oldSymbolPrefixKey = (int) reader.ReadVarByteLong();
            _newSymbolPrefixKey = (int) reader.ReadVarByteLong();
            // The container was written as a counted byte array, so it is parsed from a counted
            // reader over that block, which makes it the last field.
            _metadataContainer = new MetadataContainer(version, reader.GetCountedReader());
        }

        public IBitWriter Serialize(byte version)
        {
            BitWriter writer = new BitWriter();
            writer.WriteVarByteLong(_updatedInstrumentId);
            writer.WriteVarByteLong(_oldSymbolPrefixKey);
            writer.WriteVarByteLong(_newSymbolPrefixKey);
            // The container's bytes go last with a length prefix, matching the counted reader used
            // in Deserialize.
            writer.WriteCountedByteArray(_metadataContainer.Serialize(version).Bytes);
            return writer; 
        }


        public int UpdatedInstrumentId
        {
            get { return _updatedInstrumentId; }
        }

        public int NewSymbolPrefixKey
        {
            get { return _newSymbolPrefixKey; }
        }

        public int OldSymbolPrefixKey
        {
            get { return _oldSymbolPrefixKey; }
        }

        public MetadataContainer MetadataContainer
        {
            get { return _metadataContainer; }
        }


        public override string ToString()
        {
            return new ToStringUtility(typeof(InstrumentListItemUpdate))
                .Append("UpdatedInstrumentId", _updatedInstrumentId)
                .Append("OldSymbolPrefixKey", _oldSymbolPrefixKey)
                .Append("NewSymbolPrefixKey", _newSymbolPrefixKey)
                .Append("MetadataContainer", _metadataContainer)
                .ToString();
        }

        public override bool Equals(object obj)
        {
            if (this == obj) return true; 

            InstrumentListItemUpdate other = obj as InstrumentListItemUpdate;
            if (other == null) return false;

            // object.Equals on the containers treats two null containers as equal and otherwise
            // defers to MetadataContainer.Equals.
            return _updatedInstrumentId == other._updatedInstrumentId &&
                   _oldSymbolPrefixKey == other._oldSymbolPrefixKey &&
                   _newSymbolPrefixKey == other._newSymbolPrefixKey &&
                   Equals(_metadataContainer, other._metadataContainer);
        }
    }
}
