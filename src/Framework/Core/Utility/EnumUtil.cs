using System;

namespace QUAREVIA.Framework.Core.Utility
{
    public static class EnumUtil
    {
        /// <summary>
        /// Tells whether a flags value holds all the bits of the flag.
        /// </summary>
        public static bool Contains<TEnum>(TEnum value, TEnum flag) where TEnum : struct
        {
            // A zero flag always yields true, because every value holds all of its zero bits.
            long flagBits = Convert.ToInt64(flag);
            return (Convert.ToInt64(value) & flagBits) == flagBits;
        }
    }
}
