using System;
using System.Globalization;

using QUAREVIA.Framework.Core.Utility;

namespace QUAREVIA.Market.Domain.Data
{
   /// <summary>
   /// Utility providing conversion between different presentations
   /// (raw, normalized, tick and currency) of decimal price strings.
   /// </summary>
   public static class PriceStringConversion
   {
      /// <summary>
      /// Converts value to suitable decimal string representation.
      /// </summary>
      /// <param name="decimalPrice">Decimal price value.</param>
      /// <param name="tickSize">Positive tick size to adjust.</param>
      /// <returns>String presentation of decimal price value.</returns>
      /// <exception cref="ArgumentException">Tick size is not positive value.</exception>
      public static string FormatDecimal(double decimalPrice, double tickSize)
      {
         // The tick size must be positive because its decimal places set the output format.
         QUAREVIAUtils.VerifyArgument(tickSize > 0, "tickSize should be positive.");

         string formatComponent = "F";
         // Digits come from the tick size, so a price shows as many decimals as one tick needs.
         // Tick 0.25 gives "F2", so 101.5 prints as "101.50"; a whole tick such as 5 gives "F0".
         int fractionalDigitsNumber = getFractionalDigitsNumber(tickSize);
         string format = formatComponent + fractionalDigitsNumber.ToString(CultureInfo.InvariantCulture);

         // Invariant culture keeps "." as the separator whatever the thread culture, so the text
         // parses back through TryParseDecimal.
         return decimalPrice.ToString(format, CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// Converts value to raw price string representation
      /// using passed scale attribute.
      /// </summary>
      /// <param name="decimalPrice">Decimal price value to convert.</param>
      /// <param name="scale">The scale which should be used to convert.</param>
      /// <returns>
      /// Raw string representation of passed decimal value using 
      /// passed scale attribute.
      /// </returns>
      public static string FormatRaw(double decimalPrice, DisplayScale scale)
      {
         return PriceScaleConversion.ConvertDecimalToRaw(decimalPrice, scale)
            .ToString(CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// Converts value to normalized price string representation
      /// using passed scale attributes.
      /// </summary>
      /// <param name="decimalPrice">Decimal price value to convert.</param>
      /// <param name="scale">The scale which normalized value will be converted with and 
      /// for which fractional part of the resulting normalized value will be formed.</param>
      /// <param name="decimalPrecision">The decimal number precision to multiply decimal price value on when
      /// decimal scale is passed as scale attribute. Note that this number should not 
      /// exceed the longest mantissa length (15-16 digits) for double, so that accurate rounding is possible.</param>
      /// <returns>
      /// Normalized string representation of passed decimal value using 
      /// passed scale attributes.
      /// </returns>
      public static string FormatNormalized(double decimalPrice, DisplayScale scale, uint decimalPrecision)
      {
         return PriceScaleConversion.ConvertDecimalToNormalized(
            decimalPrice, scale, decimalPrecision)
            .ToString(CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// Converts value to normalized price string representation
      /// using passed scale attributes and decimalPrecision = 0.
      /// </summary>
      /// <param name="decimalPrice">Decimal price value to convert.</param>
      /// <param name="scale">The scale which normalized value will be converted with and 
      /// for which fractional part of the resulting normalized value will be formed.</param>
      /// <returns>
      /// Normalized string representation of passed decimal value using 
      /// passed scale attributes and decimalPrecision = 0.
      /// </returns>
      public static string FormatNormalized(double decimalPrice, DisplayScale scale)
      {
         return PriceScaleConversion.ConvertDecimalToNormalized(
            decimalPrice, scale)
            .ToString(CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// Converts value to tick units string representation with passed tick size.
      /// </summary>
      /// <param name="decimalPrice">Decimal price value to convert.</param>
      /// <param name="tickSize">The tick size to which result string must be fit.</param>
      /// <returns>
      /// Tick units string representation of the decimal price described by passed tick size.
      /// </returns>
      /// <exception cref="ArgumentException">Tick size is not positive value.</exception>
      public static string FormatTickUnits(double decimalPrice, double tickSize)
      {
         long tickUnits = PriceScaleConversion.ConvertDecimalToTickUnits(decimalPrice, tickSize);
         return tickUnits.ToString(CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// Converts value to currency (tick units * tick value)
      /// string representation with passed parameters.<para/>
      /// Count of fractional signs in resulting string 
      /// calculated using passed tick value.<para/>
      /// </summary>
      /// <param name="decimalPrice">Decimal price value to convert.</param>
      /// <param name="tickSize">Tick size value to operate with.</param>
      /// <param name="tickValue">Tick value to operate and calculate
      /// resulting fractional signs count.</param>
      /// <returns>
      /// Currency string representation of the decimal price described by 
      /// passed tick value and tick size.
      /// </returns>
      /// <exception cref="ArgumentException">Tick size is not positive value or tick value is not positive value.</exception>
      public static string FormatCurrencyUnits(double decimalPrice, double tickSize, double tickValue)
      {
         double currency = PriceScaleConversion.ConvertDecimalToCurrencyUnits(decimalPrice, tickSize, tickValue);

         string formatComponent = "F";
         // The decimals follow the tick value, not the tick size. A tick value of 12.5 gives "F1",
         // so three ticks print as "37.5".
         int fractionalDigitsNumber = getFractionalDigitsNumber(tickValue);
         string format = formatComponent + fractionalDigitsNumber.ToString(CultureInfo.InvariantCulture);

         return currency.ToString(format, CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// Parses formatted decimal price string.
      /// </summary>
      /// <param name="value">String to parse.</param>
      /// <param name="result">If parsing is successful, this result contains parsed value.</param>
      /// <returns>TRUE if parsing is successful, false - otherwise.</returns>
      public static bool TryParseDecimal(string value, out double result)
      {
         double tryResult;
         // NumberStyles.Any accepts surrounding whitespace, leading or trailing signs, parentheses
         // for negatives, thousands separators and exponents, so "1,234.5" and "(2)" both parse.
         bool success = double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out tryResult);
         // On failure the result is NaN rather than the 0 that double.TryParse leaves, so a caller
         // who ignores the return value does not receive a plausible price.
         result = success ? tryResult : double.NaN;

         return success;
      }

      /// <summary>
      /// Parses normalized price string to its decimal representation.
      /// </summary>
      /// <param name="value">Normalized price string.</param>
      /// <param name="scale">The scale that should be used to convert from normalized to decimal.</param>
      /// <param name="result">If parsing is successful, this result contains parsed decimal price value.</param>
      /// <returns>
      /// TRUE if parsing is successful, false - otherwise.
      /// </returns>
      public static bool TryParseNormalized(string value, DisplayScale scale, out double result)
      {
         long parsedValue;
         // Normalized text must be a whole number within long range. "12.0" is accepted as 12,
         // while "12.5" fails and yields NaN.
         bool success = long.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out parsedValue);
         result = success ? PriceScaleConversion.ConvertNormalizedToDecimal(parsedValue, scale) : Double.NaN;

         return success;
      }

      /// <summary>
      /// Converts price string in tick units presentation to decimal representation.
      /// </summary>
      /// <param name="value">The string in tick units presentation to convert.</param>
      /// <param name="tickSize">The tick size that should be used for conversion.</param>
      /// <param name="result">If parsing is successful, this result contains parsed and converted decimal price value.</param>
      /// <returns>
      /// TRUE if parsing is successful, false - otherwise.
      /// </returns>
      public static bool TryParseTickUnits(string value, double tickSize, out double result)
      {
         long parsedValue;
         // Tick units follow the same whole-number rule as normalized text.
         bool success = long.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out parsedValue);
         result = success ? PriceScaleConversion.ConvertTickUnitsToDecimal(parsedValue, tickSize) : Double.NaN;

         return success;
      }

      /// <summary>
      /// Converts price string in currency presentation to decimal representation.
      /// </summary>
      /// <param name="value">The string in currency presentation to convert.</param>
      /// <param name="tickSize">The tick size that should be used for conversion.</param>
      /// <param name="tickValue">The tick value that should be used for conversion.</param>
      /// <param name="result">If parsing is successful, this result contains parsed and converted decimal price value.</param>
      /// <returns>
      /// TRUE if parsing is successful, false - otherwise.
      /// </returns>
      public static bool TryParseCurrencyUnits(string value, double tickSize, double tickValue, out double result)
      {
         double parsedValue;
         // Currency text may carry a fraction, so it is parsed as a double before conversion.
         bool success = double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out parsedValue);
         result = success ? PriceScaleConversion.ConvertCurrencyUnitsToDecimal(parsedValue, tickSize, tickValue) : double.NaN;

         return success;
      }

      /// <summary>
      /// Counts the decimal places of value by multiplying by 10 until it is integral: 0.25 gives
      /// 2, 0.125 gives 3, 5 and 0 give 0. Decimal holds at most 28 fractional digits, so the loop
      /// runs at most 28 times.
      /// </summary>
      private static int getFractionalDigitsNumber(double value)
      {
         int digitsNumber = 0;
         // The cast throws OverflowException for NaN, infinities, or magnitudes beyond the decimal
         // range.
         decimal decimalValue = (decimal)value;
         while (decimalValue != decimal.Truncate(decimalValue))
         {
            decimalValue = decimalValue * 10;
            ++digitsNumber;
         }

         return digitsNumber;
      }
   }
}
