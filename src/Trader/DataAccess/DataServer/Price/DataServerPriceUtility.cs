namespace QUAREVIA.Trader.DataAccess.DataServer.Price
{
    using System;
    using QUAREVIA.Trader.Core.Utility;
    using QUAREVIA.Market.Domain.Data;

    /// <summary>
    /// Provides integer-price operations.
    /// </summary>
    internal static class DataServerPriceUtility
    {
        /// <summary>
        /// In 32-bit encoding this value, int.MinValue widened to long, marks a signed field that
        /// holds no price.
        /// </summary>
        private const long INVALID_INTEGER_32 = -0x80000000L;
        private const long PRICE_INVERT_VALUE_32 = -0x100000000L;
        /// <summary>
        /// In 24-bit encoding bit 23 is the sign bit; the value with only that bit set marks a
        /// signed field with no price.
        /// </summary>
        private const int SIGNED_ZERO = 0x00800000;
        private const int UNSIGNED_ZERO = 0x00000000;
        private const int PRICE_INVERT_VALUE = -0x1000000;

        /// <summary>
        /// Returns null for the double.MinValue sentinel, otherwise the price snapped to the tick
        /// grid.
        /// </summary>
        public static ScaledPrice ConvertToScaledPrice(double price, decimal tickSize)
        {
            if (price == Double.MinValue)
            {
                //not initialized price
                return null;
            }
            return ScaledPrice.CreateScaledPriceSafeFromDouble(normalizePrice(price, (double)tickSize));
        }


        public static double AdjustByTickSize(double price, decimal tickSize)
        {
            if (price == Double.MinValue)
            {
                //not initialized price
                return double.MinValue;
            }
            return normalizePrice(price, (double)tickSize);
        }
        /// <summary>
        /// Converts a price in integer encoding to a double price normalized by the tick size.
        /// </summary>
        /// <param name="price">The price in integer encoding.</param>
        /// <param name="couldBeNegative">True if price could be negative, false if not.</param>
        /// <param name="scale">The price scale.</param>
        /// <param name="tickSize">The price tick size.</param>
        /// <param name="is32bitPrice">Determines whether prices are 32/64 bit encoded.</param>
        /// <param name="doublePrice">The converted price, or double.MinValue if the encoding holds no price.</param>
        /// <returns>True if a price was converted.</returns>
        public static bool TryConvertToDoublePrice(long price,
                                                          bool couldBeNegative,
                                                          DisplayScale scale,
                                                          decimal tickSize,
                                                         bool is32bitPrice,
                                                         out double doublePrice)
        {
            long signedZeroPattern = is32bitPrice ? INVALID_INTEGER_32 : SIGNED_ZERO;
            long priceInvertValue = is32bitPrice ? PRICE_INVERT_VALUE_32 : PRICE_INVERT_VALUE;

            if (couldBeNegative)
            {
                if (price == signedZeroPattern) //'invalid' pattern for signed
                {
                    doublePrice = double.MinValue;
                    return false;
                }

                // Sign-extend a negative value into the long before scaling, e.g. 24-bit 0xFFFFFE
                // becomes -2 after ORing bits 24 to 63.
                if ((price & signedZeroPattern) == signedZeroPattern)
                {
                    price |= priceInvertValue;
                }
            }
            else if (price == UNSIGNED_ZERO)
            {
                doublePrice = double.MinValue;
                return false;
            }

            // A zero tick size is taken as 1 here, so the price is rounded to whole units, unlike
            // AdjustByTickSize, which then leaves the price unrounded.
            doublePrice = normalizePrice(Protocol.Price.RawToDecimalPriceScaleConversion.ConvertRawToDecimal(price, scale), tickSize == 0 ? 1 : (double)tickSize);
            return true;
        }

        public static ScaledPrice ConvertToScaledPrice(long price,
                                              bool couldBeNegative,
                                              DisplayScale scale,
                                              decimal tickSize,
                                             bool is32BitPrice)
        {
            double convertedPrice;
            // Null rather than a zero price when the encoding holds no price.
            return TryConvertToDoublePrice(price, couldBeNegative, scale, tickSize, is32BitPrice, out convertedPrice) ?
                ScaledPrice.CreateScaledPriceSafeFromDouble(convertedPrice) : null;
        }

        /// <summary>
        /// Snaps to the nearest multiple of tickSize using Math.Round's default to-even midpoint
        /// rule, e.g. 101.37 at tick 0.25 is 405.48 ticks, so 101.25. The decimal cast trims binary
        /// noise from the product and throws OverflowException outside decimal range.
        /// </summary>
        private static double normalizePrice(double price, double tickSize)
        {
            return tickSize == 0 ? price : (double)((decimal)(Math.Round((price / tickSize)) * tickSize));
        }
    }
}
