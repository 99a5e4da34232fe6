using System;
using System.Collections.Generic;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Writes and reads the plain values of archived (bit-packed) objects.
    /// </summary>
    public static class ArchiveUtils
    {
        private const int INT32_WIDTH = 32;

        public static void WriteUInt32(IBitWriter archive, uint value)
        {
            archive.WriteUInt(value, INT32_WIDTH);
        }

        public static uint ReadUInt32(IBitReader archive)
        {
            return archive.ReadUInt(INT32_WIDTH);
        }

        public static void WriteInt32(IBitWriter archive, int value)
        {
            // The unchecked cast keeps all 32 bits, so -1 is written as 0xFFFFFFFF, and ReadInt32
            // turns it back into -1.
            WriteUInt32(archive, unchecked((uint)value));
        }

        public static int ReadInt32(IBitReader archive)
        {
            return unchecked((int)ReadUInt32(archive));
        }

        /// <summary>
        /// Writes the number of items, then each item.
        /// </summary>
        public static void WriteListOfT<T>(IBitWriter archive, IList<T> items) where T : IArchiveSerializable
        {
            // The count is written first as a 32-bit value, because ReadListOfT reads it to know
            // how many items follow.
            WriteUInt32(archive, (uint)items.Count);
            foreach (T item in items)
            {
                item.Serialize(archive);
            }
        }

        /// <summary>
        /// Reads a list written by <see cref="WriteListOfT{T}"/>, each item by <paramref name="readItem"/>.
        /// </summary>
        public static List<T> ReadListOfT<T>(IBitReader archive, Func<IBitReader, T> readItem)
        {
            // A count of zero gives an empty list, not null. Each item is read by readItem in the
            // order in which the items were written.
            uint count = ReadUInt32(archive);
            var result = new List<T>();
            for (uint i = 0; i < count; i++)
            {
                result.Add(readItem(archive));
            }
            return result;
        }
    }
}
