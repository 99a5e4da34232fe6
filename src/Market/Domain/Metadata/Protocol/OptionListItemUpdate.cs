/*
 * Describes one change to an option list: the id of the affected item, the list it belongs to, and
 * the kind of update. Serialize writes the two ids as var-byte integers and the update type as one
 * byte. Deserialize reads them back in that order with no optional fields, so both must change
 * together. Equality compares all three values.
 */
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    public class OptionListItemUpdate : ISerializable
    {
        private int _updatedItemId;
        private int _listId;
        private ListItemUpdateType _listItemUpdateType;

        /// <summary>
        /// No check is made on the ids or the update type, and all values are stored as given.
        /// </summary>
        public OptionListItemUpdate(int updatedItemId, int listId,
                                   ListItemUpdateType listItemUpdateType)
        {
            _updatedItemId = updatedItemId;
            _listId = listId;
            _listItemUpdateType = listItemUpdateType;
        }

        /// <summary>
        /// Used when reading from the wire, and all three fields come from Deserialize.
        /// </summary>
        public OptionListItemUpdate(byte version, IBitReader protocolObjectReader)
        {
            Deserialize(version, protocolObjectReader);
        }

        public int UpdatedItemId
        {
            get { return _updatedItemId; }
        }

        public int ListId
        {
            get { return _listId; }
        }

        public ListItemUpdateType ListItemUpdateType
        {
            get { return _listItemUpdateType; }
        }

        public void Deserialize(byte version, IBitReader protocolObjectReader)
        {
            _updatedItemId = (int) protocolObjectReader.ReadVarByteLong();
            _listId = (int) protocolObjectReader.ReadVarByteLong();
            // The update type is a single byte, so ListItemUpdateType values must fit in 0 to 255
            // to round-trip.
            _listItemUpdateType = (ListItemUpdateType) protocolObjectReader.ReadByte();
        }

        public IBitWriter Serialize(byte version)
        {
            BitWriter writer = new BitWriter(); 
            writer.WriteVarByteLong(_updatedItemId);
            writer.WriteVarByteLong(_listId);
            writer.WriteByte((byte)_listItemUpdateType);
            return writer;
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(OptionListItemUpdate))
                .AppendBase(base.ToString())
                .Append("UpdatedItemId", _updatedItemId)
                .Append("ListId", _listId)
                .Append("ListItemUpdateType", _listItemUpdateType)
                .ToString();
        }

        public override bool Equals(object obj)
        {
            if (this == obj) return true; 
            
            OptionListItemUpdate other = obj as OptionListItemUpdate;
            if (other == null)
            {
                return false; 
            }

            // Each field is compared in turn, and the first mismatch returns false.
            if (other._updatedItemId != _updatedItemId)
            {
                return false;     
            }
            if (other._listId != _listId)
            {
                return false; 
            }
            if (other._listItemUpdateType != _listItemUpdateType)
            {
                return false; 
            }
            return true; 
        }
    }
}
