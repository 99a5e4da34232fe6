/*
 * Stores instrument metadata by ID and keeps two name indexes, one by proposed symbol and one by
 * gateway full name. Both indexes match case-insensitively and point to IDs in the collection.
 * AddOrUpdateInstrumentMetadata fills the gateway-name index the first time an ID is seen,
 * UpdateInstrumentMetadata replaces an entry and drops its symbol mappings, and Clear empties all
 * three stores together. Lookups return null or 0 when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;

namespace QUAREVIA.Trader.Domain.Instruments.Data.Metadata
{
    internal sealed class InstrumentMetadataCache
    {
        private readonly InstrumentMetadataCollection _instrumentMetadataCollection =
            new InstrumentMetadataCollection();

        /// <summary>
        /// Several proposed symbols can map to the same ID, which is why removal has to scan the
        /// values.
        /// </summary>
        private readonly IDictionary<string, int> _instrumentIdByProposedSymbolDictionary =
            new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Written only when an ID is added for the first time.
        /// </summary>
        private readonly IDictionary<string, int> _instrumentIdByFullNameInGatewayFormatDictionary =
            new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);

        public InstrumentMetadata this[int instrumentId]
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return _instrumentMetadataCollection.SafeGetValue(instrumentId);
            }
        }

        /// <summary>
        /// AddOrUpdate returns true when an entry with this ID was already present and has just
        /// been replaced. In that case only the symbol index changes: an expired instrument loses
        /// all its symbol mappings, otherwise proposedSymbol is pointed at the ID. For a new ID the
        /// gateway name is always indexed, but an expired instrument is not given a symbol mapping.
        /// </summary>
        public void AddOrUpdateInstrumentMetadata(string proposedSymbol, InstrumentMetadata instrumentMetadata)
        {
            var instrumentIdChanged = _instrumentMetadataCollection.AddOrUpdate(instrumentMetadata);
            if (instrumentIdChanged)
            {
                if (instrumentMetadata.Expired)
                    removeFromProposedSymbolDictionary(instrumentMetadata.InstrumentID);
                else
                    _instrumentIdByProposedSymbolDictionary[proposedSymbol] = instrumentMetadata.InstrumentID;
                return;
            }

            _instrumentIdByFullNameInGatewayFormatDictionary[instrumentMetadata.FullNameInGatewayFormat] = instrumentMetadata.InstrumentID;
            
            if (!instrumentMetadata.Expired) 
            {
                _instrumentIdByProposedSymbolDictionary[proposedSymbol] = instrumentMetadata.InstrumentID;   
            }
        }

        public void UpdateInstrumentMetadata(InstrumentMetadata instrumentMetadata)
        {
            _instrumentMetadataCollection.AddOrUpdate(instrumentMetadata);
            // Removes every symbol mapped to this ID, so symbol lookups return 0 until a
            // resolution response maps them again.
            removeFromProposedSymbolDictionary(instrumentMetadata.InstrumentID);
        }

        public IEnumerable<InstrumentMetadata> GetChangedInstumentMetadata(ICommodityMetadata commodityMetadata)
        {
            // Copies are collected into a list first, so the caller can apply them after this loop
            // ends. Applying them changes the collection, which would break a live enumeration.
            var changedMetadata = new LinkedList<InstrumentMetadata>();

            foreach (var metadata in _instrumentMetadataCollection)
            {
                if (metadata.CommodityId == commodityMetadata.CommodityId)
                {
                    // The override chosen by runtime type keeps futures and options in their own
                    // types. Only copies that differ from the cached entry are returned.
                    var newMetadata = metadata.UpdateCommodityMetadata(commodityMetadata);
                    if (!newMetadata.Equals(metadata))
                    {
                        changedMetadata.AddLast(newMetadata);
                    }
                }
            }

            return changedMetadata;
        }

        public InstrumentMetadata GetInstrumentMetadataByFullGatewayName(string fullGatewayName)
        {
            int instrumentId;
            if (!_instrumentIdByFullNameInGatewayFormatDictionary.TryGetValue(fullGatewayName, out instrumentId))
            {
                return null;
            }
            // Unlike SafeGetValue, this indexer throws on a missing key. Every ID in the name
            // index stays in the collection, because entries are only replaced, and Clear empties
            // both stores together.
            return _instrumentMetadataCollection[instrumentId];
        }

        public int GetInstrumentIdByFullGatewayName(string fullGatewayName)
        {
            int instrumentId;
            if (!_instrumentIdByFullNameInGatewayFormatDictionary.TryGetValue(fullGatewayName, out instrumentId))
            {
                return 0;
            }
            return instrumentId;
        }

        public int GetInstrumentIdByProposedSymbol(string proposedSymbol)
        {
            int instrumentId;
            if (!_instrumentIdByProposedSymbolDictionary.TryGetValue(proposedSymbol, out instrumentId))
            {
                return 0;
            }
            return instrumentId;
        }

        public InstrumentMetadata GetInstrumentMetadataByGatewayFamilyName(string gatewayFamilyName)
        {
            // Returns the first entry in collection order whose gateway name starts with the
            // family name, matched case-sensitively. AddOrUpdate removes and re-adds entries, so
            // recently updated entries move to the end and are found last.
            return _instrumentMetadataCollection.FirstOrDefault(
                metadata => metadata.FullNameInGatewayFormat.StartsWith(gatewayFamilyName, StringComparison.Ordinal));
        }

        public void Clear()
        {
            _instrumentMetadataCollection.Clear();
            _instrumentIdByProposedSymbolDictionary.Clear();
            _instrumentIdByFullNameInGatewayFormatDictionary.Clear();
        }

        private void removeFromProposedSymbolDictionary(int instrumentId)
        {
            // Keys are gathered first and removed afterwards, because a Dictionary can't be
            // modified while it is being enumerated.
            var itemsToRemove = new Queue<string>();
            foreach (var item in _instrumentIdByProposedSymbolDictionary)
            {
                if (item.Value == instrumentId)
                {
                    itemsToRemove.Enqueue(item.Key);
                }
            }

            while (itemsToRemove.Count != 0)
            {
                _instrumentIdByProposedSymbolDictionary.Remove(itemsToRemove.Dequeue());
            }
        }
    }
}
