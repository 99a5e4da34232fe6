/*
 * Describes one symbol search column by a name and a field type. These are written as a string
 * followed by the field type as a variable-length unsigned number, and read back in that order.
 * The reading constructor and Deserialize both go through the private deserialize, which checks
 * the reader before reading; the version is ignored. Equality compares the name and the field
 * type.
 */
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    /// <summary>
    /// A column of the symbol search answer: its name and the type of its values.
    /// </summary>
    public class SymbolPropertyMetadata : ISerializable
    {
        private string _name;
        private FieldType _fieldType;

        public SymbolPropertyMetadata(string name, FieldType fieldType)
        {
            _name = name;
            _fieldType = fieldType;
        }

        public SymbolPropertyMetadata(byte version, IBitReader reader)
        {
            // The constructor calls the private deserialize, not the virtual Deserialize, so an
            // override in a derived class does not run while the object is being built.
            deserialize(reader);
        }

        public string Name { get { return _name; } }

        public FieldType FieldType { get { return _fieldType; } }

        public virtual IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            writer.WriteString(_name);
            writer.WriteVarByteULong((ulong) _fieldType);
            return writer;
        }

        public virtual void Deserialize(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        private void deserialize(IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");
            _name = reader.ReadString();
            // The field type is cast from the ulong that Serialize writes with (ulong) _fieldType,
            // so the value survives a round trip.
            _fieldType = (FieldType) reader.ReadVarByteULong();
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof (SymbolPropertyMetadata))
                .Append("Name", _name)
                .Append("FieldType", _fieldType)
                .ToString();
        }

        public override bool Equals(object obj)
        {
            SymbolPropertyMetadata that = obj as SymbolPropertyMetadata;
            return that != null && _name == that._name && _fieldType == that._fieldType;
        }

        public override int GetHashCode()
        {
            // A null name is hashed as the empty string so GetHashCode does not throw, and objects
            // that Equals calls equal still get equal hashes.
            return (_name ?? string.Empty).GetHashCode() ^ (int) _fieldType;
        }
    }
}
