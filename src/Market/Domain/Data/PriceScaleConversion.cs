using System;
using System.Collections.Generic;

using QUAREVIA.Framework.Core.Utility;

namespace QUAREVIA.Market.Domain.Data
{
   /// <summary>
   /// Utility providing conversion between different price values.<para/>
   /// Contains methods for converting decimal price to its presentation in
   /// different units (raw, normalized, tick and currency).<para/>
   /// Contains methods for converting prices in different units to decimal price.<para/>
   /// </summary>
   public static class PriceScaleConversion
   {
      #region constants
      /// <summary>
      /// Added before Floor, so an exact half goes toward zero: 2.5 gives 2, 2.500002 gives 3.
      /// </summary>
      private const double ALMOST_HALF = 0.499999;
      /// <summary>
      /// Default precision: a decimal-scale price is multiplied by the main denominator only.
      /// </summary>
      private const uint DECIMAL_PRECISION = 0;
      #endregion


      #region instance fields

      private static readonly IDictionary<DisplayScale, ScaleAttributes> _scaleAttributes;

      #endregion


      #region constructor

      /// <summary>
      /// <see cref="PriceScaleConversion"/> constructor
      /// </summary>
      static PriceScaleConversion()
      {
         // capacity for dictionary
         int dictCapacity = Enum.GetValues(typeof(DisplayScale)).Length;

         // Keys compare and hash by the enum's underlying value.
         _scaleAttributes = new Dictionary<DisplayScale, ScaleAttributes>(dictCapacity, new DisplayScaleComparer());

         DisplayScale[] decimalScales = new[]
            {
               DisplayScale.TenMinusZero, DisplayScale.TenMinusOne, DisplayScale.TenMinusTwo,
               DisplayScale.TenMinusThree, DisplayScale.TenMinusFour, DisplayScale.TenMinusFive,
               DisplayScale.TenMinusSix, DisplayScale.TenMinusSeven, DisplayScale.TenMinusEight,
               DisplayScale.TenMinusNine, DisplayScale.TenMinusTen, DisplayScale.TenMinusEleven,
               DisplayScale.TenMinusTwelve, DisplayScale.TenMinusThirteen, DisplayScale.TenMinusFourteen,
               DisplayScale.TenMinusFifteen
            };

         // The array order gives the power: TenMinusTwo has denominator 10^2 = 100.
         for (int i = 0; i < decimalScales.Length; ++i)
         {
            long mainDenominator = (long)(Math.Pow(10, i));
            _scaleAttributes.Add(decimalScales[i], new ScaleAttributes(decimalScales[i], ScaleType.Decimal, mainDenominator));
         }

         DisplayScale[] binaryScales = new[]
            {
               DisplayScale.TwoMinusOne, DisplayScale.TwoMinusTwo, DisplayScale.TwoMinusThree,
               DisplayScale.TwoMinusFour, DisplayScale.TwoMinusFive, DisplayScale.TwoMinusSix,
               DisplayScale.TwoMinusSeven, DisplayScale.TwoMinusEight, DisplayScale.TwoMinusNine,
               DisplayScale.TwoMinusTen
            };

         for (int i = 0; i < binaryScales.Length; ++i)
         {
            // The list starts at 2^-1, hence i + 1: TwoMinusOne gives 2, TwoMinusTen gives 1024.
            long mainDenominator = (long)(Math.Pow(2, i + 1));
            _scaleAttributes.Add(binaryScales[i], new ScaleAttributes(binaryScales[i], ScaleType.Binary, mainDenominator));
         }

         DisplayScale[] fractionalScales = new[]
            {
               DisplayScale.HalfThirtySeconds, DisplayScale.QuarterThirtySeconds,
               DisplayScale.EighthThirtySeconds, DisplayScale.HalfSixtyFourths,
               DisplayScale.QuarterSixtyFourths
            };
         // Both arrays pair by index with fractionalScales: HalfThirtySeconds is 2^5 = 32 main and
         // 2^6 = 64 additional, QuarterSixtyFourths is 64 and 256.
         int[] mainExponents = { 5, 5, 5, 6, 6 };
         int[] additionalExponents = { 6, 7, 8, 7, 8 };

         for (int i = 0; i < fractionalScales.Length; ++i)
         {
            long mainDenominator = (long)(Math.Pow(2, mainExponents[i]));
            int additionalDenominator = (int)(Math.Pow(2, additionalExponents[i]));
            _scaleAttributes.Add(fractionalScales[i],
               new ScaleAttributes(fractionalScales[i], ScaleType.Fractional, mainDenominator, additionalDenominator));
         }
      }

      #endregion


      #region public static methods

      /// <summary>
      /// Determines whether passed scale is decimal or null scale.
      /// </summary>
      /// <param name="scale">Scale to verify.</param>
      /// <returns><c>True</c>, if passed scale is decimal or null scale; otherwise, <c>false</c>.</returns>
      public static bool IsDecimalScale(DisplayScale scale)
      {
         // A scale missing from the table throws ArgumentException instead of returning false.
         return getScaleAttributes(scale).ScaleType == ScaleType.Decimal;
      }

      /// <summary>
      /// Returns type of the passed scale.
      /// </summary>
      /// <param name="scale">The scale which type should be returned</param>
      /// <returns>Scale type of the passed scale</returns>
      public static ScaleType GetScaleType(DisplayScale scale)
      {
         return getScaleAttributes(scale).ScaleType;
      }

      /// <summary>
      /// Returns raw denominator of the passed scale.
      /// </summary>
      /// <param name="scale">The scale which denominator should be returned</param>
      /// <returns>Denominator of the passed scale</returns>
      public static long GetRawScaleDenominator(DisplayScale scale)
      {
         return getScaleAttributes(scale).RawDenominator;
      }

      /// <summary>
      /// Converts decimal price value to raw price.
      /// </summary>
      /// <param name="decimalPrice">The decimal price value to convert.</param>
      /// <param name="scale">The scale that should be used.</param>
      /// <returns>The raw price.</returns>
      public static long ConvertDecimalToRaw(double decimalPrice, DisplayScale scale)
      {
         verifyDecimalPriceValue(decimalPrice);

         // e.g. 1.25 at TenMinusTwo gives 125, and 1.5 at TwoMinusOne gives 3.
         double raw = decimalPrice * getScaleAttributes(scale).RawDenominator;
         long resultValue;
         // The rounded value is returned either way; a false result only means fractional digits
         // were lost and gets logged.
         bool success = checkAndRound(raw, out resultValue);
         if (!success && Log.IsVerboseEnabled)
         {
            Log.Verbose(
               "Some digits were lost while converting decimal price {0} to raw with " +
               "scale {1} (result value before rounding was {2}).",
               decimalPrice, scale, raw);
         }

         return resultValue;
      }

      /// <summary>
      /// Converts decimal price value to tick units representation with given tick size.
      /// </summary>
      /// <param name="decimalPrice">The decimal price value to convert.</param>
      /// <param name="tickSize">The tick size to operate with.</param>
      /// <returns>The tick units representation of passed price with passed tick size.</returns>
      /// <exception cref="ArgumentException">Tick size is not positive value.</exception>
      public static long ConvertDecimalToTickUnits(double decimalPrice, double tickSize)
      {
         QUAREVIAUtils.VerifyArgument(tickSize > 0, "tickSize should be positive.");
         verifyDecimalPriceValue(decimalPrice);

         // e.g. 1.2345 with tick 0.0005 gives 2469; the rounding absorbs division noise.
         return roundPriceValue(decimalPrice / tickSize);
      }

      /// <summary>
      /// Converts decimal price value to currency representation described by given tick parameters.
      /// </summary>
      /// <param name="decimalPrice">The decimal price value to convert.</param>
      /// <param name="tickSize">The tick size value to operate with.</param>
      /// <param name="tickValue">The tick value to operate with.</param>
      /// <returns>
      /// Currency representation (tick units * tick value) of decimal price value
      /// described by passed tick parameters
      /// </returns>
      /// <exception cref="ArgumentException">Tick size is not positive value or tick value is not positive value.</exception>
      public static double ConvertDecimalToCurrencyUnits(double decimalPrice, double tickSize, double tickValue)
      {
         QUAREVIAUtils.VerifyArgument(tickSize > 0, "tickSize should be positive.");
         QUAREVIAUtils.VerifyArgument(tickValue > 0, "tickValue should be positive.");
         verifyDecimalPriceValue(decimalPrice);

         // Assumed tick value always associated with tick size, so that:
         // curency = tick units * tick value
         // decimal = tick units * tick size
         // decimal = curency / tick value * tick size
         return decimalPrice / tickSize * tickValue;
      }

      /// <summary>
      /// Converts decimal price value to normalized price with the given parameters.
      /// </summary>
      /// <param name="decimalPrice">The decimal price value to convert.</param>
      /// <param name="scale">The scale the decimal price value will be converted with and 
      /// for which fractional part of the resulting normalized value is composed.</param>
      /// <param name="decimalPrecision">The decimal number precision to multiply decimal price value on when
      /// decimal scale is passed as scale attribute. Note that this number should not 
      /// exceed the longest mantissa length (15-16 digits) for double, so that accurate rounding is possible.</param>
      /// <returns>The normalized price with the given parameters.</returns>
      /// <exception cref="ArgumentException">Unknown scale attribute was passed.</exception>
      public static long ConvertDecimalToNormalized(double decimalPrice, DisplayScale scale, uint decimalPrecision)
      {
         verifyDecimalPriceValue(decimalPrice);

         // 2-1 and 2-2 are put together since they have the same normalized to decimal conversion logic
         if (scale == DisplayScale.TwoMinusOne
             || scale == DisplayScale.TwoMinusTwo)
         {
            // The value is written in tenths, rounded with exact halves going toward zero: 1.5
            // gives 15, 1.25 gives 12, 1.75 gives 17.
            scale = DisplayScale.TenMinusOne;
         }

         var scaleAttributes = getScaleAttributes(scale);

         long normalized = 0L;
         switch (scaleAttributes.ScaleType)
         {
            case ScaleType.Decimal:
               normalized = convertDecimalToNormalizedWithDecimalScale(decimalPrice, scaleAttributes, decimalPrecision);
               break;
            case ScaleType.Binary:
               normalized = convertDecimalToNormalizedWithBinaryScale(decimalPrice, scaleAttributes);
               break;
            case ScaleType.Fractional:
               normalized = convertDecimalToNormalizedWithFractionalScale(decimalPrice, scaleAttributes);
               break;
         }
         return normalized;
      }

      /// <summary>
      /// Converts decimal price value to normalized price with the given parameters and 0 decimal precision.
      /// </summary>
      /// <param name="decimalPrice">The decimal price value to convert.</param>
      /// <param name="scale">The scale the decimal price value will be converted with and 
      /// for which fractional part of the resulting normalized value is composed.</param>
      /// <returns>The normalized price with the given parameters and 0 decimal precision.</returns>
      /// <exception cref="ArgumentException">Unknown scale attribute was passed.</exception>
      public static long ConvertDecimalToNormalized(double decimalPrice, DisplayScale scale)
      {
         return ConvertDecimalToNormalized(decimalPrice, scale, DECIMAL_PRECISION);
      }

      /// <summary>
      /// Converts raw price value to double price value.
      /// </summary>
      /// <param name="rawPrice">The raw price value to convert.</param>
      /// <param name="scale">The scale the raw price value will be converted with.</param>
      /// <returns>The decimal representation of the passed raw value.</returns>
      public static double ConvertRawToDecimal(long rawPrice, DisplayScale scale)
      {
         // Not rounded: 125 at TenMinusTwo gives 1.25.
         return (double)rawPrice / getScaleAttributes(scale).RawDenominator;
      }

      /// <summary>
      /// Converts normalized price value to double prices.
      /// </summary>
      /// <param name="normalizedPrice">The normalized price value to convert.</param>
      /// <param name="scale">The scale the normalized price value will be converted with.</param>
      /// <returns>The decimal representation of the passed value.</returns>
      public static double ConvertNormalizedToDecimal(long normalizedPrice, DisplayScale scale)
      {
         // The scale is looked up before the halves/quarters check, so those two use their own
         // denominators (2 or 4), not TenMinusOne's.
         var scaleAttributes = getScaleAttributes(scale);

         // 2-1 and 2-2 are put together since they have the same normalized to decimal conversion logic
         if (scale == DisplayScale.TwoMinusOne
             || scale == DisplayScale.TwoMinusTwo)
         {
            // e.g. 12 at TwoMinusTwo gives 1.25, and 15 at TwoMinusOne gives 1.5.
            return convertNormalizedWithBinaryScaleAndFractionalEndToDecimal(normalizedPrice, scaleAttributes);
         }

         double normalized = 0;
         switch (scaleAttributes.ScaleType)
         {
            case ScaleType.Decimal:
               normalized = convertNormalizedWithDecimalScaleToDecimal(normalizedPrice, scaleAttributes,
                                                                       DECIMAL_PRECISION);
               break;
            case ScaleType.Binary:
               normalized = convertNormalizedWithBinaryScaleToDecimal(normalizedPrice, scaleAttributes);
               break;
            case ScaleType.Fractional:
               normalized = convertNormalizedWithFractionalScaleToDecimal(normalizedPrice, scaleAttributes);
               break;
         } // switch

         return normalized;
      }

      /// <summary>
      /// Converts tick units value to its decimal representation described by passed tick size.
      /// </summary>
      /// <param name="tickUnitsNumber">The tick units value to convert.</param>
      /// <param name="tickSize">The tick size value to operate with.</param>
      /// <returns>Decimal representation of passed tick units value described by passed tick parameters</returns>
      /// <exception cref="ArgumentException">Tick size is not positive value.</exception>
      public static double ConvertTickUnitsToDecimal(long tickUnitsNumber, double tickSize)
      {
         QUAREVIAUtils.VerifyArgument(tickSize > 0, "tickSize should be positive.");

         // Not rounded; the product carries double noise, e.g. 3 * 0.1 gives 0.30000000000000004.
         return tickUnitsNumber * tickSize;
      }

      /// <summary>
      /// Converts currency value to its decimal representation described by passed tick parameters.
      /// </summary>
      /// <param name="currencyUnits">The currency value to convert.</param>
      /// <param name="tickSize">The tick size value to operate with.</param>
      /// <param name="tickValue">The tick value to operate with.</param>
      /// <returns>Decimal representation of passed currency value described by passed tick parameters</returns>
      /// <exception cref="ArgumentException">Tick size is not positive value or tick value is not positive value.</exception>
      public static double ConvertCurrencyUnitsToDecimal(double currencyUnits, double tickSize, double tickValue)
      {
         QUAREVIAUtils.VerifyArgument(tickSize > 0, "tickSize should be positive.");
         QUAREVIAUtils.VerifyArgument(tickValue > 0, "tickValue should be positive.");

         // Assumed tick value always associated with tick size, so that:
         // curency = tick units * tick value
         // decimal = tick units * tick size
         // decimal = curency / tick value * tick size
         return currencyUnits / tickValue * tickSize;
      }

      /// <summary>
      /// Rounds decimal presentation of price to be fit to tick using 
      /// passed rounding rule.
      /// </summary>
      /// <param name="decimalPrice">Value to rounding.</param>
      /// <param name="tickSize">Tick size to which result 
      /// of rounding should fit.</param>
      /// <param name="roundingRule">Rounding rule which should be used.</param>
      /// <returns>Rounded decimal price.</returns>
      /// <exception cref="ArgumentException">Tick size is not positive value.</exception>
      public static double RoundPrice(double decimalPrice, double tickSize, PriceRoundingRule roundingRule)
      {
         QUAREVIAUtils.VerifyArgument(tickSize > 0, "tickSize should be positive.");

         // Without trimming, 0.3 / 0.1 is 2.9999999999999996 and ToLesser would floor it to 2.
         double result = trimRepresentationNoise(decimalPrice / tickSize);
         switch (roundingRule)
         {
            case PriceRoundingRule.ToGreater:
               result = Math.Ceiling(result);
               break;
            case PriceRoundingRule.ToLesser:
               result = Math.Floor(result);
               break;
            case PriceRoundingRule.ToNearest:
               result = roundPriceValue(result);
               break;
            default:
               // An unknown rule throws InvalidOperationException, not ArgumentException.
               throw new InvalidOperationException("Rounding rule is not supported.");
         }

         // The product can show double noise again, e.g. 3 * 0.1 gives 0.30000000000000004.
         return result * tickSize;
      }

      /// <summary>
      /// Checks if price is fit to tick.
      /// </summary>
      /// <param name="price">Price to check.</param>
      /// <param name="tickSize">Tick size.</param>
      /// <returns><c>True</c> if price is fit to tick, else <c>False</c>.</returns>
      /// <exception cref="ArgumentException">Tick size is not positive value.</exception>
      public static bool CheckDecimalPriceTickSizeFit(double price, double tickSize)
      {
         QUAREVIAUtils.VerifyArgument(tickSize > 0, "tickSize should be positive.");

         double quotient = trimRepresentationNoise(price / tickSize);
         // Trimming makes 0.3 with tick 0.1 count as a fit.
         return Math.Truncate(quotient) == quotient;
      }

      #endregion // public static methods


      #region private (static) methods

      /// <exception cref="ArgumentOutOfRangeException">The price value is out of the supported range.</exception>
      private static void verifyDecimalPriceValue(double decimalPrice)
      {
         // Magnitudes of 1e28 and above throw, including 1e28 itself.
         if (decimalPrice <= -1e+28 || decimalPrice >= 1e+28)
         {
            throw new ArgumentOutOfRangeException(string.Format("Invalid price value: {0}.", decimalPrice));
         }
      }

      private static bool checkAndRound(double value, out long resultValue)
      {
         resultValue = roundPriceValue(value);
         // True only when the value was already whole; 2.5 gives false.
         return value - (double)resultValue == 0.0;
      }

      /// <summary>
      /// Rounds value.
      /// </summary>
      /// <param name="value">Value to round.</param>
      /// <returns>Rounded value.</returns>
      private static long roundPriceValue(double value)
      {
         // It could be easily had this function to be not so simple if it was using 
         // some standard framework's Math.Round function, which could not be used because
         // of limited accuracy of double type (there is no exact value for ALMOST_HALF constant)
         // and rounding expectations of this function (~1.49999999999 and ~1.50000000000001
         // are rendered differently).
         return (long)(Math.Sign(value) * Math.Floor(Math.Abs(value) + ALMOST_HALF));
      }

      /// <summary>
      /// Rounds value to 15 significant digits (decimal conversion) to drop binary representation noise.
      /// </summary>
      private static double trimRepresentationNoise(double value)
      {
         // The decimal cast keeps at most 15 significant digits; the bound keeps the value inside
         // decimal's range, where the cast would otherwise throw OverflowException.
         return Math.Abs(value) < 1e+28 ? (double)(decimal)value : value;
      }

      private static long convertDecimalToNormalizedWithDecimalScale(
         double decimalPrice, ScaleAttributes scaleAttributes, uint decimalPrecision)
      {
         // e.g. 1.25 at TenMinusTwo gives 125 with precision 0 and 12500 with precision 2.
         double normalized =
            decimalPrice * Math.Pow(10, (double)decimalPrecision) * scaleAttributes.MainDenominator;

         long resultValue;
         bool success = checkAndRound(normalized, out resultValue);
         if (!success && Log.IsVerboseEnabled)
         {
            Log.Verbose(
               "Some digits were lost while converting decimal price {0} to normalized with " +
               "scale {1} (result value before rounding was {2}).",
               decimalPrice, scaleAttributes.Scale, normalized);
         }

         return resultValue;
      }

      /// <summary>
      /// The whole part is shifted left by the denominator's digit count and the numerator is put
      /// after it: 3.375 at TwoMinusThree (8, one digit) gives 3 * 10 + 3 = 33.
      /// </summary>
      private static long convertDecimalToNormalizedWithBinaryScale(
         double decimalPrice, ScaleAttributes scaleAttributes)
      {
         double absPrice = Math.Abs(decimalPrice);

         // big part
         long bigPart = (long)Math.Truncate(absPrice);

         // little part
         double little = (absPrice - bigPart) * scaleAttributes.MainDenominator;
         long littlePart;
         bool success = checkAndRound(little, out littlePart);
         if (!success && Log.IsVerboseEnabled)
         {
            Log.Verbose(
               "Some digits were lost while converting price {0} to normalized with " +
               "scale {1} (result numerator before rounding was {2}.",
               decimalPrice, scaleAttributes.Scale, little);
         }
         // Rounding can reach the denominator: 1.9999 at TwoMinusThree gives 8/8, carried over as
         // 2 and 0, so 20.
         if (littlePart >= scaleAttributes.MainDenominator)
         {
            littlePart = 0;
            bigPart++;
         }

         // compose parts into a long
         long normalized =
            (long)(bigPart * Math.Pow(10, scaleAttributes.MainDenominatorDigitsNumber))
            + littlePart;

         // The sign comes from the price: -3.375 gives -33.
         return decimalPrice < 0 ? -normalized : normalized;
      }

      /// <summary>
      /// One extra digit holds a tenth of the main numerator: 101.515625 at HalfThirtySeconds gives
      /// 33/64, that is 16.5/32, written as 101 * 1000 + 165 = 101165.
      /// </summary>
      private static long convertDecimalToNormalizedWithFractionalScale(
         double decimalPrice, ScaleAttributes scaleAttributes)
      {
         double absPrice = Math.Abs(decimalPrice);

         // big part
         double bigPart = Math.Truncate(absPrice);

         // additional numerator part
         double little = (absPrice - bigPart) * scaleAttributes.AdditionalDenominator;
         long littlePart;
         bool success = checkAndRound(little, out littlePart);
         if (!success && Log.IsVerboseEnabled)
         {
            Log.Verbose(
               "Some digits were lost while converting price {0} to normalized with " +
               "scale {1} (result additional numerator before rounding was {2}.",
               decimalPrice, scaleAttributes.Scale, little);
         }
         // Carry as in the binary case when the numerator rounds up to a whole unit.
         if (littlePart >= scaleAttributes.AdditionalDenominator)
         {
            littlePart = 0;
            bigPart++;
         }

         // adjust to fit into main denominator scale
         littlePart = roundPriceValue(littlePart * 10.0 / scaleAttributes.AdditionalDenominatorAdjustment);

         // compose parts into a long
         long normalized =
            (long)(bigPart * Math.Pow(10, scaleAttributes.MainDenominatorDigitsNumber + 1))
            + littlePart;

         return decimalPrice < 0 ? -normalized : normalized;
      }

      private static double convertNormalizedWithDecimalScaleToDecimal(long normalizedPrice, ScaleAttributes scaleAttributes, uint decimalPrecision)
      {
         // e.g. 125 at TenMinusTwo with precision 0 gives 1.25.
         return normalizedPrice / (scaleAttributes.MainDenominator * Math.Pow(10, decimalPrecision));
      }

      /// <summary>
      /// Reverses the binary layout: 33 at TwoMinusThree gives 3 + 3/8 = 3.375.
      /// </summary>
      private static double convertNormalizedWithBinaryScaleToDecimal(long normalizedPrice, ScaleAttributes scaleAttributes)
      {
         long absPrice = Math.Abs(normalizedPrice);

         long exponent = (long)(Math.Pow(10, scaleAttributes.MainDenominatorDigitsNumber));

         // big part
         long bigPart = absPrice / exponent;

         // fractional little part
         long littlePart = absPrice % exponent;

         // compose parts into a double
         double doubleValue = bigPart + littlePart / (double)scaleAttributes.MainDenominator;

         return normalizedPrice < 0 ? -doubleValue : doubleValue;
      }

      private static double convertNormalizedWithBinaryScaleAndFractionalEndToDecimal(
         long normalizedPrice, ScaleAttributes scaleAttributes)
      {
         long absPrice = Math.Abs(normalizedPrice);

         long exponent = (long)(Math.Pow(10, scaleAttributes.MainDenominatorDigitsNumber));

         // big part
         long bigPart = absPrice / exponent;

         // little part
         double littlePart = absPrice % exponent * 0.1 * scaleAttributes.MainDenominator;

         // compose parts into a double
         double doubleValue = bigPart + (double)roundPriceValue(littlePart) / scaleAttributes.MainDenominator;

         return normalizedPrice < 0 ? -doubleValue : doubleValue;
      }

      private static double convertNormalizedWithFractionalScaleToDecimal(long normalizedPrice, ScaleAttributes scaleAttributes)
      {
         long absPrice = Math.Abs(normalizedPrice);

         // One more digit than the main denominator has: 101165 at HalfThirtySeconds splits into
         // 101 and 165.
         long exponent = (long)(Math.Pow(10, scaleAttributes.MainDenominatorDigitsNumber + 1));

         // big part
         long bigPart = absPrice / exponent;

         // little part
         double littlePart = absPrice % exponent / 10.0;
         // 16.5 thirty-seconds times adjustment 2 gives 33/64, so 101.515625.
         littlePart = roundPriceValue(littlePart * scaleAttributes.AdditionalDenominatorAdjustment);

         // compose parts into a double
         double doubleValue = bigPart + littlePart / scaleAttributes.AdditionalDenominator;

         return normalizedPrice < 0 ? -doubleValue : doubleValue;
      }

      private static ScaleAttributes getScaleAttributes(DisplayScale scale)
      {
         ScaleAttributes scaleAttributes;
         if (!_scaleAttributes.TryGetValue(scale, out scaleAttributes))
         {
            throw new ArgumentException(string.Format("Unknown scale: {0}", scale));
         }

         return scaleAttributes;
      }

      #endregion


      #region nested type: DisplayScaleComparer

      private sealed class DisplayScaleComparer : IEqualityComparer<DisplayScale>
      {
         #region IEqualityComparer<DisplayScale> Members
         public bool Equals(DisplayScale lhs, DisplayScale rhs)
         {
            return lhs == rhs;
         }

         public int GetHashCode(DisplayScale value)
         {
            return (int)value;
         }
         #endregion
      }

      #endregion nested type: DisplayScaleComparer

      #region nested type: ScaleAttributes

      private class ScaleAttributes
      {
         #region instance fields
         public readonly DisplayScale Scale;
         public readonly ScaleType ScaleType;
         public readonly long MainDenominator;
         public readonly int MainDenominatorDigitsNumber;
         public readonly int AdditionalDenominator;
         public readonly int AdditionalDenominatorAdjustment;
         #endregion


         #region constructor
         public ScaleAttributes(
            DisplayScale scale, ScaleType scaleType, long mainDenominator,
            int additionalDenominator = 0)
         {
            Scale = scale;
            ScaleType = scaleType;
            MainDenominator = mainDenominator;
            // Decimal digits the numerator needs: 8 gives 1, 32 gives 2, 1024 gives 4.
            MainDenominatorDigitsNumber = (int)Math.Ceiling(Math.Log10((double)mainDenominator));
            AdditionalDenominator = additionalDenominator;
            // Zero for decimal and binary scales; for fractional ones it is the ratio, e.g. 256 /
            // 32 = 8.
            AdditionalDenominatorAdjustment = (int)(additionalDenominator / mainDenominator);
         }
         #endregion


         #region public properties
         public long RawDenominator
         {
            get
            {
               // Fractional scales count raw prices in the finer unit, e.g. QuarterThirtySeconds
               // counts in 128ths.
               return (ScaleType == ScaleType.Fractional) ? AdditionalDenominator : MainDenominator;
            }
         }
         #endregion
      }
      #endregion // nested type: ScaleAttributes
   }
}
