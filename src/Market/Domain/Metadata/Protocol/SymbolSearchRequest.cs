/*
 * Holds a symbol search (a text plus lists of category and filter ids) and writes it to or reads
 * it from the bit stream. The text goes first as a string, then the categories and filters, each
 * as a count followed by one variable-length number per id, and Deserialize reads them back in
 * that order. The version argument is accepted but not used in either direction.
 */
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    /// <summary>
    /// Asks the IMS for the symbols that match a text, within categories and filters of the search conditions
    /// (<see cref="SearchConditionsResponse"/>; none: all).
    /// </summary>
    public class SymbolSearchRequest : ISerializable
    {
        private string _text;
        private IList<int> _categories;
        private IList<int> _filters;

        public SymbolSearchRequest(string text, IList<int> categories, IList<int> filters)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(text, "text");
            _text = text;
            // Null lists become empty arrays, so Serialize writes a count of 0 for them, and the
            // properties and ToString never see null.
            _categories = categories ?? new int[0];
            _filters = filters ?? new int[0];
        }

        /// <summary>
        /// Leaves every field to Deserialize, which throws if the reader is null.
        /// </summary>
        public SymbolSearchRequest(byte version, IBitReader reader)
        {
            Deserialize(version, reader);
        }

        public string Text { get { return _text; } }

        public IList<int> Categories { get { return _categories; } }

        public IList<int> Filters { get { return _filters; } }

        public virtual IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            writer.WriteString(_text);
            writeIds(writer, _categories);
            writeIds(writer, _filters);
            return writer;
        }

        public virtual void Deserialize(byte version, IBitReader reader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");
            _text = reader.ReadString();
            _categories = readIds(reader);
            _filters = readIds(reader);
        }

        private static void writeIds(IBitWriter writer, IList<int> ids)
        {
            // For example, categories [3, 17] are written as 2, 3, 17, and readIds rebuilds them
            // from the count.
            writer.WriteVarByteULong((ulong) ids.Count);
            foreach (var id in ids)
            {
                writer.WriteVarByteULong((ulong) id);
            }
        }

        private static IList<int> readIds(IBitReader reader)
        {
            // The array is sized from the count written first, then filled in order; the
            // fixed-size array is what the properties return after reading.
            var ids = new int[(int) reader.ReadVarByteULong()];
            for (var i = 0; i < ids.Length; i++)
            {
                ids[i] = (int) reader.ReadVarByteULong();
            }
            return ids;
        }

        public override string ToString()
        {
            return new ToStringUtility(typeof(SymbolSearchRequest))
                .Append("Text", _text)
                .Append("Categories", _categories.EnumerableToString())
                .Append("Filters", _filters.EnumerableToString())
                .ToString();
        }
    }
}
