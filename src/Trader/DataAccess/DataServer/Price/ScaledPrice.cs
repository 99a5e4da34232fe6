namespace QUAREVIA.Trader.DataAccess.DataServer.Price
{
    using global::System;
    using global::System.Diagnostics;

    using QUAREVIA.Framework.Domain.Data;
    using QUAREVIA.Trader.Core.Utility;

    /// <summary>
    /// An immutable price value object.
    /// </summary>
    [DebuggerDisplay("{DecimalPrice}")]
    public sealed class ScaledPrice : IEquatable<ScaledPrice>
    {
        /// <summary>
        /// This reserved value marks an unset price. The private decimal constructor refuses it,
        /// and the Safe factories turn it into null.
        /// </summary>
        private const decimal _nullValue = DoubleUtil.ReservedNullValue;
        /// <summary>
        /// The price scale which is used to make sense of the data.
        /// </summary>
        public readonly DecimalPriceScale DecimalScale;

        /// <summary>
        /// The price value.
        /// </summary>
        public readonly decimal DecimalPrice = DoubleUtil.ReservedNullValue;

        /// <summary>
        /// The index is the scale: dividing a scaled integer by EXPONENTS[n] gives the price, and
        /// multiplying undoes it. A scale above 7 has no entry and throws IndexOutOfRangeException.
        /// </summary>
        private static readonly decimal[] EXPONENTS =
        {
            decimal.One,      // 10^0
            10m,              // 10^1
            100m,             // 10^2
            1000m,            // 10^3
            10000m,           // 10^4
            100000m,          // 10^5
            1000000m,         // 10^6
            10000000m,        // 10^7
        };

        /// <summary>
        /// Construct a ScaledPrice instance using a decimal price and a scale.
        /// </summary>
        /// <param name="scale">See <see cref="DecimalPriceScale"/></param>
        /// <param name="longBase">The price value, scaled using the given scale.</param>
        public ScaledPrice(DecimalPriceScale scale, long longBase)
        {
            DecimalScale = scale;
            // For example, scale 2 and 12345 give 123.45. Division by a power of ten keeps every
            // digit in decimal.
            DecimalPrice = longBase / exponent((int)scale);
        }

        /// <summary>
        /// Copy Ctor.
        /// </summary>
        public ScaledPrice(ScaledPrice other)
        {
            DecimalScale = other.DecimalScale;
            DecimalPrice = other.DecimalPrice;
        }

        /// <summary>
        /// Construct a ScaledPrice instance with an offset from another instance.
        /// </summary>
        /// <param name="other">The other price instance.</param>
        /// <param name="offset">The (positive) offset value.</param>
        /// <param name="isAscending">True if the addition should be positive.</param>
        public ScaledPrice(ScaledPrice other, ulong offset, bool isAscending)
        {
            DecimalScale = other.DecimalScale;
            decimal decimalOffset = offset;

            if (!isAscending)
            {
                decimalOffset *= decimal.MinusOne;
            }

            // The offset is counted in units of this price's scale. For example, offset 5 on
            // 123.45 at scale 2 gives 123.50 ascending and 123.40 descending.
            DecimalPrice = other.DecimalPrice + (decimalOffset / exponent((int)DecimalScale));
        }

        /// <summary>
        /// Construct a ScaledPrice instance with an offset from another instance.
        /// </summary>
        /// <param name="other">The other (anchor) price.</param>
        /// <param name="offset">The (signed) offset value.</param>
        public ScaledPrice(ScaledPrice other, long offset)
            : this(other, (ulong) Math.Abs(offset), offset >= 0)
        {

        }

        /// <summary>
        /// Construct a ScaledPrice instance using a decimal price value (forcing
        /// the best possible precision).
        /// </summary>
        private ScaledPrice(decimal price)
        {
            // The reserved unset value is refused here. CreateScaledPriceSafe checks for it first
            // and returns null instead.
            if (price == _nullValue)
                throw new ArgumentException(
                    $"Can't construct a {nameof(ScaledPrice)} from Decimal.{nameof(decimal.MinValue)}, use the static factory method {nameof(ScaledPrice.CreateScaledPriceSafe)} instead.");

            // The scale is the count of decimal places, capped at 7, so 1.25 gets scale 2. Digits
            // past the seventh stay in DecimalPrice but are lost in IntegerPrice.
            DecimalScale = determineScale(price);
            DecimalPrice = price;

            //Constructor needs to throw exception here if scaledPrice is out of range.
            unscale(DecimalPrice, DecimalScale);
        }

        /// <summary>
        /// Calculates the offset between two prices in the specified scale.
        /// </summary>
        /// <param name="basePrice">The other (anchor) price.</param>
        /// <param name="offsetScale">The scale of the offset value.</param>
        /// <returns>The offset value.</returns>
        public long OffsetFrom(ScaledPrice basePrice, DecimalPriceScale offsetScale)
        {
            // The cast truncates toward zero. For example, 100.127 minus 100.1 at scale 2 gives 2,
            // not 3.
            return unscale(DecimalPrice - basePrice.DecimalPrice, offsetScale);
        }

        /// <summary>
        /// The price value as a 64-bit integer, scaled by the price scale.
        /// </summary>
        public long IntegerPrice
        {
            // For example, 123.45 at scale 2 gives 12345.
            get { return unscale(DecimalPrice, DecimalScale); }
        }


        /// <summary>
        /// <c>True</c> if lhs is less than rhs.
        /// </summary>
        public static bool operator <(ScaledPrice lhs, ScaledPrice rhs)
        {
            // A null side makes every comparison false, so with one null both a < b and a >= b are
            // false.
            return checkPricesNotNull(lhs, rhs) && lhs.DecimalPrice < rhs.DecimalPrice;
        }

        /// <summary>
        /// <c>True</c> if lhs is greater than rhs.
        /// </summary>
        public static bool operator >(ScaledPrice lhs, ScaledPrice rhs)
        {
            return checkPricesNotNull(lhs, rhs) && lhs.DecimalPrice > rhs.DecimalPrice;
        }

        /// <summary>
        /// <c>True</c> if lhs is greater than or equal to rhs.
        /// </summary>
        public static bool operator >=(ScaledPrice lhs, ScaledPrice rhs)
        {
            return checkPricesNotNull(lhs, rhs) && lhs.DecimalPrice >= rhs.DecimalPrice;
        }

        /// <summary>
        /// <c>True</c> if lhs is less than or equal to rhs.
        /// </summary>
        public static bool operator <=(ScaledPrice lhs, ScaledPrice rhs)
        {
            return checkPricesNotNull(lhs, rhs) && lhs.DecimalPrice <= rhs.DecimalPrice;
        }

        /// <summary>
        /// Creates a difference price value from two price values.
        /// </summary>
        public static ScaledPrice operator -(ScaledPrice lhs, ScaledPrice rhs)
        {
            // A null on either side gives null, not an exception.
            if (lhs == null || rhs == null)
                return null;

            var scale = lhs.DecimalScale;

            // The result takes the finer of the two scales so that no decimal place is lost. For
            // example, 1.5 at scale 1 minus 0.25 at scale 2 gives 1.25 at scale 2.
            if (scale < rhs.DecimalScale)
            {
                scale = rhs.DecimalScale;
            }

            return new ScaledPrice(scale, unscale(lhs.DecimalPrice - rhs.DecimalPrice, scale));
        }

        /// <summary>
        /// Creates an sum price value from two price values.
        /// </summary>
        public static ScaledPrice operator +(ScaledPrice lhs, ScaledPrice rhs)
        {
            if (lhs == null || rhs == null)
                return null;

            var scale = lhs.DecimalScale;

            if (scale < rhs.DecimalScale)
            {
                scale = rhs.DecimalScale;
            }

            // The sum uses the same scale rule as subtraction. A sum too large for a long at that
            // scale throws OverflowException in unscale.
            return new ScaledPrice(scale, unscale(lhs.DecimalPrice + rhs.DecimalPrice, scale));
        }

        public static bool operator ==(ScaledPrice lhs, ScaledPrice rhs)
        {
            return equals(lhs, rhs);
        }

        public static bool operator !=(ScaledPrice lhs, ScaledPrice rhs)
        {
            return !equals(lhs, rhs);
        }

        /// <summary>Default <c>object</c> hash-code getter.</summary>
        public override int GetHashCode()
        {
            // Combines both fields, like equals, so equal prices always hash alike.
            return DecimalScale.GetHashCode() ^ DecimalPrice.GetHashCode();
        }

        /// <summary>
        /// <c>True</c> if other is equal to this, else <c>False</c>.
        /// </summary>
        public override bool Equals(object right)
        {
            return equals(this, right as ScaledPrice);
        }

        /// <summary>Default equality check.</summary>
        public bool Equals(ScaledPrice right)
        {
            return equals(this, right);
        }

        /// <summary>
        /// To-String method override.
        /// </summary>
        public override string ToString()
        {
            var ctsu = new ToStringUtility(GetType());
            return ctsu.Append("DecimalScale", DecimalScale.ToString()).Append("DecimalPrice", DecimalPrice).ToString();
        }

        private static bool equals(ScaledPrice left, ScaledPrice right)
        {
            // The reference check comes first, so two nulls are equal and one null is unequal. The
            // scale must match as well as the value, so 1.5 at scale 1 differs from 1.50 at scale
            // 2.
            return (object)left == (object)right
                   || (checkPricesNotNull(left, right)
                       && left.DecimalScale == right.DecimalScale
                       && left.DecimalPrice == right.DecimalPrice);
        }

        private static bool checkPricesNotNull(ScaledPrice lhs, ScaledPrice rhs)
        {
            // The casts to object keep this check from calling the overloaded == operator, which
            // would recurse back into equals.
            return (object)lhs != null && (object)rhs != null;
        }

        private static DecimalPriceScale determineScale(decimal originalDecimal)
        {
            int scale = 0;
            decimal result = originalDecimal;
            while (Math.Floor(result) != result)
            {
                result *= 10;
                scale++;
                // Caps the scale at 7, the last index of EXPONENTS. Longer fractions keep their
                // digits only in DecimalPrice.
                if (scale > 7)
                {
                    scale = 7;
                    break;
                }
            }
            return (DecimalPriceScale)scale;
        }

        private static long unscale(decimal val, DecimalPriceScale scale)
        {
            // The cast truncates toward zero, so 2.7 becomes 2 and -2.7 becomes -2. It throws
            // OverflowException when the result does not fit a long, and the private constructor
            // relies on that throw.
            return (long)(val * exponent((int)scale));
        }

        private static decimal exponent(int scale)
        {
            return EXPONENTS[scale];
        }

        /// <summary>
        /// A static factory used to construct a <see cref="ScaledPrice"/> from a double, or null if the double is not a set value.
        /// </summary>
        /// <param name="doublePrice">The source double (can be unset).</param>
        /// <returns>The constructed price-value (can be null).</returns>
        public static ScaledPrice CreateScaledPriceSafeFromDouble(double doublePrice)
        {
            // The cast to decimal throws OverflowException for NaN, infinities and values beyond
            // the decimal range, if IsValueSet lets them through.
            return DoubleUtil.IsValueSet(doublePrice)
                ? new ScaledPrice((decimal)doublePrice)
                : null;
        }

        /// <summary>
        /// A static factory used to construct a <see cref="ScaledPrice"/> from a decimal, or null if the decimal is not a set value.
        /// </summary>
        /// <param name="decimalPrice">The source decimal(can be DoubleUtil.ReservedNullValue).</param>
        /// <returns>The constructed price-value (can be null).</returns>
        public static ScaledPrice CreateScaledPriceSafe(decimal decimalPrice)
        {
            // The reserved value gives null instead of the exception the private constructor would
            // throw.
            return decimalPrice != DoubleUtil.ReservedNullValue ?
                     new ScaledPrice(decimalPrice) : null;
        }

        /// <summary>
        /// Get decimal price safely.
        /// </summary>
        /// <returns>decimal.MinValue if scaledPrice is null or scaledPrice's value is decimal.MinValue</returns>
        public static decimal GetDecimalPriceSafe(ScaledPrice scaledPrice)
        {
            if (scaledPrice == null)
            {
                // A null price maps back to the reserved value, so CreateScaledPriceSafe of the
                // result gives null again.
                return DoubleUtil.ReservedNullValue;
            }

            return scaledPrice.DecimalPrice;
        }

        /// <summary>
        /// Get double price safely.
        /// </summary>
        /// <returns>-1e+28 if scaledPrice is null or scaledPrice's value is decimal.MinValue</returns>
        public static double GetDoublePriceSafe(ScaledPrice scaledPrice)
        {
            // A null price and the reserved value both give -1e+28, a fixed marker that callers
            // must test for. Other prices may lose decimal digits as double.
            if (scaledPrice == null || scaledPrice.DecimalPrice == DoubleUtil.ReservedNullValue)
            {
                return -1e+28;
            }

            return (double)scaledPrice.DecimalPrice;
        }
    }
}
