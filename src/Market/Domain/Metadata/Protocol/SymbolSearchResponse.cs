/*
 * Holds the result of a symbol search: a status, an error message, category numbers, a metadata
 * object that lists typed symbol properties, and a table of symbols with one row per symbol and
 * one column per property. Callers either build it with the constructor and fill rows through
 * AddSymbol, or rebuild it from a bit reader. Both paths rely on three static tables keyed by
 * property field type: value converters used when rows are added, writers used by serialize, and
 * readers used by deserialize. The metadata must be in place before any row is added, written or
 * read, because its property list fixes the column count and the type of each cell.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    /// <summary>
    /// Rows are kept as object arrays of boxed values, so the metadata property list is the only
    /// record of what type each cell holds.
    /// </summary>
    public class SymbolSearchResponse : XmlSerializableResponseBase, QUAREVIA.Framework.Domain.DataContract.ISerializable
    {
        #region "Constructors"

        /// <summary>
        /// Both categories and metadata are checked for null, but the error message is stored as
        /// given.
        /// </summary>
        public SymbolSearchResponse(SymbolSearchStatus status, string errorMessage, IList<int> categories,
                                    SymbolSearchResponseMetadata metadata)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(categories, "categories");
            QUAREVIAUtils.VerifyArgumentNotNull(metadata, "metadata");
            _status = status;
            _errorMessage = errorMessage;
            _categories = categories;
            _metadata = metadata;

            // The table starts empty, and AddSymbol is the only way the shown code adds rows to
            // it.
            _symbols = new List<object[]>();
        }

        /// <summary>
        /// Initialize SymbolSearchResponse from bit array according to version
        /// </summary>
        /// <param name="version"></param>
        /// <param name="reader"></param>
        public SymbolSearchResponse(byte version, IBitReader reader)
        {
            // The fields are filled from the stream only, so a response built this way needs no
            // other setup.
            deserialize(version, reader);
        }

        #endregion
        #region "Method and uninterface Implementation"

        public SymbolSearchStatus Status
        {
            get
            {
                return _status;
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            
        }

        public IList<int> Categories
        {
            get { return _categories; }
        }

        /// <summary>
        /// This returns the property list inside the metadata object rather than the metadata
        /// object, and its order gives the column order of every row in Symbols.
        /// </summary>
        public IList<SymbolPropertyMetadata> Metadata
        {
            get { return _metadata.SymbolProperties; }
        }

        /// <summary>
        /// Checks that there is one value per metadata property and converts each value to its
        /// column's type before it stores the row. For example, with columns [Int, String],
        /// AddSymbol(5L, 7) stores the row {5 as int, "7"}. If a conversion fails, no row is added.
        /// </summary>
        public void AddSymbol(params object[] fields)
        {
            QUAREVIAUtils.Verify(fields.Length == _metadata.SymbolProperties.Count,
                            "Incorrect params count ({0}). Must be identical to metadata fields {1}.",
                            fields.Length, _metadata.SymbolProperties.Count);

            var array = new object[_metadata.SymbolProperties.Count];
            for (var i = 0; i < _metadata.SymbolProperties.Count; i++)
            {
                PropertyValueConverter propertyValueConverter;
                // A field type that has no converter in the static table stops the whole call
                // before the row is stored.
                if (!_propertyValueConverters.TryGetValue(_metadata.SymbolProperties[i].FieldType,
                                                          out propertyValueConverter))
                {
                    throw new QUAREVIAException(string.Format("Metadata field type {0} is unknown.",
                                                          _metadata.SymbolProperties[i].FieldType));
                }

                try
                {
                    array[i] = propertyValueConverter(fields[i]);
                }
                catch (Exception ex)
                {
                    // The conversion error is wrapped with the value, its runtime type and the
                    // target field type, and the original exception is kept as the inner
                    // exception.
                    throw new ArgumentException(string.Format("Value \"{0}\" of type {1} cannot be represented as field of type {2}.",
                        fields[i], fields[i].GetType(), _metadata.SymbolProperties[i].FieldType), ex);
                }
            }

            _symbols.Add(array);
        }

        public IList<object[]> Symbols
        {
            get { return _symbols; }
        }

        #region ISerializable interface methods

        /// <summary>
        /// Serializes the object via bit array
        /// </summary>
        /// <param name="version"></param>
        public virtual IBitWriter Serialize(byte version)
        {
            // Each call writes into a new writer, so the returned buffer holds only this response.
            IBitWriter protocolObjectWriter = new BitWriter();
            serialize(version, protocolObjectWriter);
            return protocolObjectWriter;
        }

        public virtual void Deserialize(byte version, IBitReader reader)
        {
            deserialize(version, reader);
        }

        #endregion

        #region Object overrides
        
        public override string ToString()
        {
            return new ToStringUtility(typeof(SymbolSearchResponse))
                .Append("Status", _status)
                .Append("ErrorMessage", _errorMessage)
                .Append("Categories", _categories)
                .Append("Metadata", _metadata)
                .Append("Symbols", _symbols)
                .ToString();
        }

        public override bool Equals(Object obj)
        {
            if (this == obj) return true;
            SymbolSearchResponse rhs = obj as SymbolSearchResponse;
            if (rhs == null) return false;
            if (_status != rhs._status) return false;
            if (_errorMessage != rhs._errorMessage) return false;
            if (!ArrayUtil.ListEquals(_categories, rhs._categories)) return false;
            // The static object.Equals is called here, so it compares by reference first and then
            // calls SymbolSearchResponseMetadata.Equals, which compares the property lists item by
            // item.
            if (!Equals(_metadata, rhs._metadata)) return false;
            // The two tables are compared row by row with ListEquals, after a count check that
            // keeps the indexing below within range for both tables.
            if (_symbols.Count != rhs._symbols.Count) return false;
            for (var i = 0; i < _symbols.Count; i++)
            {
                if (!ArrayUtil.ListEquals(_symbols[i], rhs._symbols[i]))
                {
                    return false;
                }
            }
            
            return true;
        }

        #endregion

        private void serialize(byte version, IBitWriter writer)
        {
            // The status byte is written before the compressed block, so a reader can get the
            // status without unpacking the rest.
            writer.WriteByte((byte) _status);

            // All remaining fields go into this buffer, which is compressed as a single byte array
            // at the end. Deserialize reads them back from it in the same order.
            var unpacked = new BitWriter();

            unpacked.WriteString(_errorMessage);
            unpacked.WriteVarByteULong((ulong) _categories.Count);
            
            foreach (var category in _categories)
            {
                unpacked.WriteVarByteULong((ulong)category);
            }

            // The metadata is written with a length prefix, so the reader can take exactly its
            // bytes and then carry on with the symbol count.
            unpacked.WriteCountedByteArray(_metadata.Serialize(version).Bytes);

            unpacked.WriteVarByteULong((ulong)_symbols.Count);
            foreach (var symbol in _symbols)
            {
                // Cells are written row by row, with each cell in metadata column order, and no
                // per-cell type tag. The reader can decode them only by using the same metadata.
                for (int i = 0; i < _metadata.SymbolProperties.Count; ++i)
                {
                    PropertyWriter propertyWriter;
                    if (!_propertyWriters.TryGetValue(_metadata.SymbolProperties[i].FieldType, out propertyWriter))
                    {
                        throw new QUAREVIAException(
                            string.Format(
                                        "Failed to serialize symbol search response. Metadata field type {0} is unknown.",
                                        _metadata.SymbolProperties[i].FieldType));
                    }

                    // here we expect that value can be converter in corresponding type (see PropertyWriter)
                    propertyWriter(unpacked, symbol[i]);
                }
            }
            
            // This is the last write. The payload on the wire is the status byte followed by the
            // compressed block.
            writer.WriteByteArrayCompressed(unpacked.Bytes);
        }

        private void deserialize(byte version, IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");

            // The byte is cast to the enum without a range check.
            _status = (SymbolSearchStatus)reader.ReadByte();

            IBitReader unpacked = new BitReader(reader.ReadCompressedByteArray());
            _errorMessage = unpacked.ReadString();
            // Each category takes at least one byte, so a count larger than the remaining bits
            // cannot be valid and is rejected.
            var catCount = readCount(unpacked, true);
            _categories = new int[catCount];
            for (var i = 0; i < catCount; i++)
            {
                _categories[i] = (int)unpacked.ReadVarByteULong();
            }

            // The counted reader limits the metadata parse to its length-prefixed block, and the
            // unpacked reader resumes right after it.
            _metadata = new SymbolSearchResponseMetadata(version, unpacked.GetCountedReader());

            // The size check applies only when rows carry data. With zero properties, each row is
            // empty, so a count of, for example, 1000 is accepted even when no bits remain.
            catCount = readCount(unpacked, _metadata.SymbolProperties.Count > 0);
            // The table and the categories become arrays here, not the List built by the other
            // constructor.
            _symbols = new object[catCount][];
            for (var i = 0; i < catCount; i++)
            {
                _symbols[i] = new object[_metadata.SymbolProperties.Count];
                for (var j = 0; j < _metadata.SymbolProperties.Count; j++)
                {
                    PropertyReader propertyReader;
                    if (!_propertyReaders.TryGetValue(_metadata.SymbolProperties[j].FieldType, out propertyReader))
                    {
                        throw new QUAREVIAException(
                            string.Format(
                            "Failed to deserialize symbol search response. Metadata field type {0} is unknown.",
                            _metadata.SymbolProperties[j].FieldType));
                    }

                    // Readers are chosen by the column's field type, so the cells must be read in
                    // the same row-major order that serialize wrote them.
                    _symbols[i][j] = propertyReader(unpacked);
                }
            }
        }

        #endregion

        #region "private Members"

        private delegate object PropertyValueConverter(object value);
        private delegate void PropertyWriter(IBitWriter writer, object value);
        private delegate object PropertyReader(IBitReader reader);

        /// <summary>
        /// These three tables are filled once by the static constructor and are only read after
        /// that. They cover the same seven field types, and any other field type makes AddSymbol,
        /// serialize or deserialize throw.
        /// </summary>
        private static readonly IDictionary<FieldType, PropertyWriter> _propertyWriters = 
            new Dictionary<FieldType, PropertyWriter>();

        private static readonly IDictionary<FieldType, PropertyReader> _propertyReaders = 
            new Dictionary<FieldType, PropertyReader>();

        private static readonly IDictionary<FieldType, PropertyValueConverter> _propertyValueConverters = 
            new Dictionary<FieldType, PropertyValueConverter>();

        static SymbolSearchResponse()
        {
            _propertyWriters.Add(FieldType.Bool, writeBool);
            _propertyWriters.Add(FieldType.Byte, writeByte);
            _propertyWriters.Add(FieldType.Int, writeVarByteULong);
            _propertyWriters.Add(FieldType.Long, writeVarByteULong);
            _propertyWriters.Add(FieldType.Double, writeDouble);
            _propertyWriters.Add(FieldType.String, writeString);
            _propertyWriters.Add(FieldType.DateTime, writeDateTime);

            _propertyReaders.Add(FieldType.Bool, readBool);
            _propertyReaders.Add(FieldType.Byte, readByte);
            _propertyReaders.Add(FieldType.Int, readInt);
            _propertyReaders.Add(FieldType.Long, readLong);
            _propertyReaders.Add(FieldType.Double, readDouble);
            _propertyReaders.Add(FieldType.String, readString);
            _propertyReaders.Add(FieldType.DateTime, readDateTime);

            _propertyValueConverters.Add(FieldType.Bool, convertToBool);
            _propertyValueConverters.Add(FieldType.Byte, convertToByte);
            _propertyValueConverters.Add(FieldType.Int, convertToInt);
            _propertyValueConverters.Add(FieldType.Long, convertToLong);
            _propertyValueConverters.Add(FieldType.Double, convertToDouble);
            _propertyValueConverters.Add(FieldType.String, convertToString);
            _propertyValueConverters.Add(FieldType.DateTime, convertToDateTime);
        }

        /// <summary>
        /// Rejects a count above int.MaxValue. When elementsTakeData is true, it also rejects a
        /// count above the remaining bits, because each element needs at least one bit. For
        /// example, a count of 500 with 200 bits left fails the check.
        /// </summary>
        private static int readCount(IBitReader reader, bool elementsTakeData)
        {
            ulong count = reader.ReadVarByteULong();
            QUAREVIAUtils.Verify(count <= int.MaxValue && (!elementsTakeData || count <= (ulong)reader.AvailableBits),
                            "Element count {0} exceeds remaining data size.", count);
            return (int)count;
        }

        private static object convertToBool(object value)
        {
            return Convert.ToBoolean(value);
        }

        private static object convertToByte(object value)
        {
            return Convert.ToByte(value);
        }

        private static object convertToInt(object value)
        {
            return Convert.ToInt32(value);
        }

        private static object convertToLong(object value)
        {
            return Convert.ToInt64(value);
        }

        private static object convertToDouble(object value)
        {
            return Convert.ToDouble(value);
        }

        private static object convertToString(object value)
        {
            return Convert.ToString(value);
        }

        private static object convertToDateTime(object value)
        {
            return Convert.ToDateTime(value);
        }

        private static void writeBool(IBitWriter writer, object value)
        {
            writer.WriteBool(Convert.ToBoolean(value));
        }

        private static void writeByte(IBitWriter writer, object value)
        {
            writer.WriteByte(Convert.ToByte(value));
        }

        /// <summary>
        /// Int and Long columns share this writer. The value is converted to Int64 and then
        /// reinterpreted as ulong for variable-length encoding, and readInt and readLong cast it
        /// back.
        /// </summary>
        private static void writeVarByteULong(IBitWriter writer, object value)
        {
            writer.WriteVarByteULong((ulong)Convert.ToInt64(value));
        }

        private static void writeDouble(IBitWriter writer, object value)
        {
            writer.WriteDouble(Convert.ToDouble(value));
        }

        private static void writeString(IBitWriter writer, object value)
        {
            writer.WriteString(Convert.ToString(value));
        }

        private static void writeDateTime(IBitWriter writer, object value)
        {
            writer.WriteQUAREVIADateTime(Convert.ToDateTime(value));
        }

        private static object readBool(IBitReader reader)
        {
            return reader.ReadBool();
        }

        private static object readByte(IBitReader reader)
        {
            return reader.ReadByte();
        }

        /// <summary>
        /// This is the counterpart of writeVarByteULong for Int columns. A value written as 300 is
        /// read back as the ulong 300 and then cast to the int 300.
        /// </summary>
        private static object readInt(IBitReader reader)
        {
            return (int)reader.ReadVarByteULong();
        }

        private static object readLong(IBitReader reader)
        {
            return (long)reader.ReadVarByteULong();
        }

        private static object readDouble(IBitReader reader)
        {
            return reader.ReadDouble();
        }

        private static object readString(IBitReader reader)
        {
            return reader.ReadString();
        }

        private static object readDateTime(IBitReader reader)
        {
            return reader.ReadQUAREVIADateTime();
        }

        #endregion // private

        #region "Vars and casting overloads"

        /// <summary>
        /// Deserialize replaces all five fields. Only the constructors and deserialize assign them.
        /// </summary>
        private SymbolSearchStatus _status;
        private string _errorMessage;
        private IList<int> _categories;
        private SymbolSearchResponseMetadata _metadata;
        private IList<object[]> _symbols;
        
        #endregion
    }
}
