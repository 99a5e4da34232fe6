/*
 * Keyed collection of instrument metadata indexed by InstrumentID, with a lookup that returns null
 * and a helper that replaces or adds an entry.
 */
using System.Collections.ObjectModel;

namespace QUAREVIA.Trader.Domain.Instruments.Data.Metadata
{
    internal sealed class InstrumentMetadataCollection : KeyedCollection<int, InstrumentMetadata>
    {
        protected override int GetKeyForItem(InstrumentMetadata item)
        {
            return item.InstrumentID;
        }

        public InstrumentMetadata SafeGetValue(int instumentId)
        {
            InstrumentMetadata instrumentMetadata;

            // The lookup Dictionary stays null until the first item is added, so an empty
            // collection returns null here instead of failing.
            if (Dictionary == null || !Dictionary.TryGetValue(instumentId, out instrumentMetadata))
                return null;

            return instrumentMetadata;
        }

        public bool AddOrUpdate(InstrumentMetadata instrumentMetadata)
        {
            // Removing and then adding moves a replaced entry to the end of the order. The result
            // is true when an entry with this ID already existed.
            var exists = Remove(GetKeyForItem(instrumentMetadata));
            Add(instrumentMetadata);
            return exists;
        }
    }
}
