using System.Collections;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Configuration;

namespace QUAREVIA.Trader.Domain.OrderRouting.Utility
{
    /// <summary>
    /// Keeps a table of values under a name of a local configuration store.
    /// </summary>
    internal static class HashTableHelper
    {
        /// <returns>The stored table, or an empty one when there is none.</returns>
        public static Hashtable LoadHashtable(StorageType storageType, string section)
        {
            // A section that is missing, or holds something other than a Hashtable, gives a new
            // empty table, so callers never get null.
            return ComponentHome<ILocalConfigurator>.GetComponent().Load(storageType, section, true) as Hashtable ?? new Hashtable();
        }

        /// <summary>
        /// Stores the entries in the table, over the stored values of the same keys.
        /// </summary>
        public static void UpdateHashtable(StorageType storageType, string section, IDictionary entries)
        {
            // Loads first so that stored keys absent from entries keep their values when the whole
            // table is saved back.
            var table = LoadHashtable(storageType, section);
            foreach (DictionaryEntry entry in entries)
            {
                // The indexer adds a new key or overwrites an existing one, so a key is never
                // stored twice.
                table[entry.Key] = entry.Value;
            }
            ComponentHome<ILocalConfigurator>.GetComponent().Save(storageType, section, table, true);
        }
    }
}
