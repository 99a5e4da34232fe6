using System;

namespace QUAREVIA.Framework.Domain.Data
{
    /// <summary>
    /// Exposes the parts of a decimal: its 96-bit integer mantissa and its scale (the number of decimal digits).
    /// </summary>
    public struct ExposedDecimal
    {
        private const int SCALE_SHIFT = 16;
        private const int SCALE_MASK = 0xFF;
        private const int SIGN_MASK = unchecked((int)0x80000000);

        private readonly decimal _value;

        public ExposedDecimal(decimal value)
        {
            _value = value;
        }

        /// <summary>
        /// Returns the number of decimal digits of the value as stored.
        /// </summary>
        public static uint GetPrecision(ref decimal value)
        {
            // The scale sits in bits 16 to 23 of the flags word and ranges from 0 to 28.
            return (uint)((decimal.GetBits(value)[3] >> SCALE_SHIFT) & SCALE_MASK);
        }

        /// <summary>
        /// Writes the value as <paramref name="mantissa"/> * 10^<paramref name="scale"/> (scale zero or below),
        /// with trailing zero digits taken off. Returns false if the mantissa does not fit in a long.
        /// </summary>
        public bool TryRadix10Conversion(out long mantissa, out int scale)
        {
            int[] bits = decimal.GetBits(_value);
            scale = -((bits[3] >> SCALE_SHIFT) & SCALE_MASK);
            mantissa = 0;
            // A non-zero high word or the top bit of the middle word means the mantissa needs more
            // than 63 bits.
            if (bits[2] != 0 || bits[1] < 0)
            {
                return false;
            }
            mantissa = ((long)bits[1] << 32) | (uint)bits[0];
            // Strips trailing zeros while scale is negative: 12.300, stored as 12300 with scale 3,
            // gives 123 and -1. Zero stops the loop, since 0 % 10 is 0, and scale never rises
            // above 0.
            while (scale < 0 && mantissa != 0 && mantissa % 10 == 0)
            {
                mantissa /= 10;
                scale++;
            }
            // The sign is applied last, so stripping works on the magnitude.
            if ((bits[3] & SIGN_MASK) != 0)
            {
                mantissa = -mantissa;
            }
            return true;
        }
    }
}
