/*
 * Carries a list of option list item updates. Serialize writes the item count as a variable-length
 * unsigned number, then the serialized bytes of each item as a counted byte array. Deserialize
 * reads the count back and builds each item from reader.GetCountedReader(), which reads the
 * counted arrays in the same order. The same version byte is passed to every item.
 */
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    /// <summary>
    /// The changes of the option lists a client follows (<see cref="OptionListMetadataRequest"/>), one item each.
    /// </summary>
    public class OptionListMetadataUpdate : ISerializable
    {
        private IList<OptionListItemUpdate> _items;

        public OptionListMetadataUpdate(IList<OptionListItemUpdate> items)
        {
            _items = items;
        }

        public OptionListMetadataUpdate(byte version, IBitReader reader)
        {
            Deserialize(version, reader);
        }

        public IList<OptionListItemUpdate> Items { get { return _items; } }

        public void Deserialize(byte version, IBitReader reader)
        {
            // The count sizes the new list, and the loop then reads exactly that many items.
            var count = (int) reader.ReadVarByteULong();
            _items = new List<OptionListItemUpdate>(count);
            for (var i = 0; i < count; i++)
            {
                _items.Add(new OptionListItemUpdate(version, reader.GetCountedReader()));
            }
        }

        public IBitWriter Serialize(byte version)
        {
            BitWriter writer = new BitWriter();
            // An empty list writes only a zero count; _items must not be null here, since its
            // Count is read.
            writer.WriteVarByteULong((ulong) _items.Count);
            foreach (var item in _items)
            {
                writer.WriteCountedByteArray(item.Serialize(version).Bytes);
            }
            return writer;
        }

        public override string ToString()
        {
            // EnumerableToString returns a string, so ToStringUtility writes it as is rather than
            // as a bracketed list of its own.
            return new ToStringUtility(typeof(OptionListMetadataUpdate)).Append("Items", _items.EnumerableToString()).ToString();
        }
    }
}
