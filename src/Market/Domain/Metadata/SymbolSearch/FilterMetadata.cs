/*
 * A search filter made of an id, a name and a description. It is written as a variable-length
 * unsigned id followed by two strings, and read back in the same order. Equality compares all
 * three fields.
 */
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.SymbolSearch
{
    public class FilterMetadata : ISerializable
    {
        private int _filterId;
        private string _name;
        private string _description;

        public FilterMetadata(int filterId, string name, string description)
        {
            _filterId = filterId;
            _name = name;
            _description = description;
        }

        /// <summary>
        /// The version is ignored. Serialize and Deserialize use one fixed layout.
        /// </summary>
        public FilterMetadata(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        public int FilterId { get { return _filterId; } }

        public string Name { get { return _name; } }
		
		public string Description { get { return _description; } }

        public virtual IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            serialize(writer);

            return writer;
        }

        private void serialize(IBitWriter writer)
        {
            // The id is cast to ulong for the variable-length encoding. The cast back to int in
            // deserialize restores negative ids, for example -5 round-trips as -5.
            writer.WriteVarByteULong((ulong) _filterId);
            writer.WriteString(_name);
            writer.WriteString(_description);
        }

        public virtual void Deserialize(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        /// <summary>
        /// Field order must match serialize: id, name, description.
        /// </summary>
        private void deserialize(IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");
            _filterId = (int) reader.ReadVarByteULong();
            _name = reader.ReadString();
            _description = reader.ReadString();
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof (FilterMetadata))
                .Append("FilterId", _filterId)
                .Append("Name", _name)
                .Append("Description", _description)
                .ToString();
        }

        /// <summary>
        /// Strings are compared by value, and two null names or descriptions count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            FilterMetadata that = obj as FilterMetadata;
            if (that == null)
            {
                return false;
            }
            if (_filterId != that._filterId)
            {
                return false;
            }
            if (_name != that._name)
            {
                return false;
            }
            if (_description != that._description)
            {
                return false;
            }
            return true;
        }
    }
}
