/*
 * Equality comparer for message subtypes that compares them by value and hashes them by their byte
 * value; the constructor is private, so every user shares the one Instance.
 */
using System.Collections.Generic;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter
{
    public class QUAREVIA2005MsgSubTypeComparer : IEqualityComparer<QUAREVIA2005MsgSubType>
    {
        private QUAREVIA2005MsgSubTypeComparer()
        {
        }

        public bool Equals(QUAREVIA2005MsgSubType x, QUAREVIA2005MsgSubType y)
        {
            return x == y;
        }

        public int GetHashCode(QUAREVIA2005MsgSubType value)
        {
            // Truncating to byte means values that differ only above the low byte share a hash,
            // but Equals still tells them apart.
            return (byte)value;
        }

        public static readonly QUAREVIA2005MsgSubTypeComparer Instance = new QUAREVIA2005MsgSubTypeComparer();
    }
}
