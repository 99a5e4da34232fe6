namespace QUAREVIA.Trader.Domain.OrderRouting.Utility
{
    using System;
    using System.Collections.Specialized;
    using System.Globalization;

    using QUAREVIA.Trader.Core.ComponentFramework;
    using QUAREVIA.Trader.Core.Logger;
    using QUAREVIA.Trader.Domain.Instruments.Units;

    using InstrumentMetadata = QUAREVIA.Trader.Domain.Instruments.Data.Metadata.InstrumentMetadata;
    using IMetadataAccess = QUAREVIA.Trader.Domain.Instruments.Data.Metadata.IMetadataAccess;

    /// <summary>
    /// Provides various utility functions for accomplishing things like formatting, unformatting and display.
    /// </summary>
    public static class DisplayUtilities
    {
        /// <summary>
        /// Size which is passed to client GUI if size can't fit to desired QuantityFormatKind or 
        /// it exceed client's number type (35 bits)
        /// </summary>
        public const long OVERFLOW_VOLUME = int.MaxValue;
        /// <summary>
        /// Text which displays in client GUI when size can't fit to desired QuantityFormatKind or 
        /// it exceed client's number type (35 bits)
        /// </summary>
        public const string OVERFLOW_VOLUME_TEXT = "2Billion+";
        
        private const string SHORTENED_NUMBER_FORMAT = "{0:0.##############}{1}";
        /// <summary>
        /// Added before Math.Floor to round half up. The extra 1e-15 makes values that land just
        /// under .5 through binary error still round up; for example, 2.5 becomes 3.
        /// </summary>
        private const double ALMOST_HALF = 0.5 + 1e-15;

        /// <summary>
        /// Maximum digit count shown unabbreviated for each QuantityFormatKind, indexed by its int
        /// value. Volume (4) shows 9999 in full but abbreviates 12345.
        /// </summary>
        private static readonly int[] _symbolCountLimits;
        private static readonly HybridDictionary _abbreviationByTenPower;
        private static readonly HybridDictionary _tenPowerByAbbreviation;
        
        /// <summary>
        /// Gets the display name for a symbol.
        /// </summary>
        /// <param name="fullSymbol">The full gateway name of the symbol.</param>
        /// <returns>The display name of the symbol, or the input string if the display name is not available.</returns>
        public static string GetDisplayName(string fullSymbol)
        {
            InstrumentMetadata metadata = 
                ComponentHome<IMetadataAccess>.GetComponent().GetInstrumentMetadataByFullGatewayName(fullSymbol);
            return metadata != null ? metadata.DisplayName : fullSymbol;
        }

        #region unformatting
        /// <summary>
        /// Parses the quantity string into its corresponding int-based value
        /// </summary>
        /// <returns>true on valid parse; false otherwise.</returns>
        public static bool UnformatQuantity(string quantityString, out int quantity)
        {
            // quantity stays int.MinValue on empty or unparsable input. On a negative parse it
            // holds that negative value while false is returned.
            quantity = int.MinValue;
            if (string.IsNullOrEmpty(quantityString))
            {
                processUnformatError("Quantity string should not be null or empty!");
                return false;
            }

            try
            {
                // A trailing digit means a plain integer; anything else is taken as a K, M or B
                // suffix on a decimal prefix.
                if (char.IsDigit(quantityString, quantityString.Length - 1))
                {
                    quantity = int.Parse(quantityString, CultureInfo.InvariantCulture);
                }
                else
                {
                    // The prefix allows only a current-culture decimal point, with no sign or
                    // group separators. Example: "1.5K" gives floor(1500 + 0.5) = 1500. Unknown
                    // suffixes, including "T" and lowercase letters, throw and end in false.
                    quantity = (int)Math.Floor(
                        double.Parse(
                            quantityString.Substring(0, quantityString.Length - 1), NumberStyles.AllowDecimalPoint)
                        * Math.Pow(10, getTenPowerForLetter(quantityString.Substring(quantityString.Length - 1)))
                        + ALMOST_HALF);
                }
            }
            catch (Exception)
            {
                // Parse failures return false without logging; only empty input and negative
                // results are logged.
                return false;
            }

            if (quantity < 0)
            {
                processUnformatError("Quantity can not be less than zero!");
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Parses the quantity string into its corresponding double-based value.
        /// </summary>
        /// <returns>true on valid parse; false otherwise.</returns>
        public static bool UnformatQuantity(string quantityString, out double quantity)
        {
            quantity = double.MinValue;
            if (string.IsNullOrEmpty(quantityString))
            {
                processUnformatError("Quantity string should not be null or empty!");
                return false;
            }

            try
            {
                // Unlike the int overload, plain numbers are parsed with the current culture.
                if (char.IsDigit(quantityString, quantityString.Length - 1))
                {
                    quantity = double.Parse(
                        quantityString, CultureInfo.CurrentCulture.NumberFormat);
                }
                else
                {
                    quantity = Math.Floor(
                        double.Parse(
                            quantityString.Substring(0, quantityString.Length - 1), NumberStyles.AllowDecimalPoint)
                        * Math.Pow(10, getTenPowerForLetter(quantityString.Substring(quantityString.Length - 1))) 
                        + ALMOST_HALF);
                    // Only suffixed input is capped at OVERFLOW_VOLUME; plain numbers above it are
                    // accepted.
                    if (quantity > OVERFLOW_VOLUME)
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            if (quantity < 0)
            {
                processUnformatError("Quantity can not be less than zero!");
                return false;
            }
            
            return true;
        }
        #endregion unformatting

        #region public formatting functions
        /// <summary>
        /// This will format a DOM quantity per the formatting that we currently use for displaying DOM quantities.
        /// </summary>
        /// <param name="domQuantity"></param>
        /// <returns>DOM quantity string.</returns>
        public static string FormatDOMQuantity(long domQuantity)
        {
            return formatQuantity(domQuantity, QuantityFormatKind.DOMQuantity);
        }

        /// <summary>
        /// This will format a position volume per the default formatting that we currently use for displaying 
        /// position volumes.
        /// </summary>
        /// <param name="volume"></param>
        /// <returns>Formatted volume value.</returns>
        public static string FormatPositionVolume(double volume)
        {
            return FormatPositionVolume(volume, QuantityFormatKind.Volume);
        }

        /// <summary>
        /// Null or non-positive lotsToUnits yields an empty string rather than a number.
        /// </summary>
        public static string FormatPositionVolumeInUnits(double volume, int? lotsToUnits)
        {
            double? units = convertLotsToUnits(volume, lotsToUnits);
            if (!units.HasValue)
            {
                return string.Empty;
            }

            return FormatPositionVolume(units.Value, QuantityFormatKind.Volume);
        }

        /// <summary>
        /// This will format a position volume per the custom formatting passed in.  We currently
        /// use custom formatting for certain columns.
        /// </summary>
        /// <param name="volume"></param>
        /// <param name="quantityFormatKind"></param>
        /// <returns>Formatted volume value.</returns>
        public static string FormatPositionVolume(double volume, QuantityFormatKind quantityFormatKind)
        {
            // Anything above int.MaxValue shows as OVERFLOW_VOLUME_TEXT before any abbreviation is
            // tried.
            if (volume > OVERFLOW_VOLUME)
            {
                return OVERFLOW_VOLUME_TEXT;
            }

            return formatQuantity(volume, quantityFormatKind);
        }

        /// <summary>
        /// This will format an order size per the default formatting that we currently use for displaying order sizes.
        /// </summary>
        public static string FormatOrderSize(double orderSize)
        {
            return FormatOrderSize(orderSize, QuantityFormatKind.OrderSize);
        }

        /// <summary>
        /// This will format an order size per the custom formatting passed in.
        /// </summary>
        public static string FormatOrderSize(double orderSize, QuantityFormatKind quantityFormatKind)
        {
            return formatQuantity(orderSize, quantityFormatKind);
        }

        public static string FormatOrderSizeInUnits(double orderSize, int? lotsToUnit)
        {
            double? units = convertLotsToUnits(orderSize, lotsToUnit);
            if (!units.HasValue)
            {
                return string.Empty;
            }

            return formatQuantity(units.Value, QuantityFormatKind.Units);
        }

        private static double? convertLotsToUnits(double size, int? lotsToUnit)
        {
            if (!lotsToUnit.HasValue)
            {
                return null;
            }

            if (lotsToUnit.Value < 1)
            {
                ComponentHome<ILogger>.GetComponent().Error("Lots to unit value shall be positive integer number.");
                return null;
            }

            return UnitsUtilities.LotsToUnits(size, lotsToUnit.Value);
        }
        #endregion

        private static void processUnformatError(string message)
        {
            ComponentHome<ILogger>.GetComponent().Error(string.Format(
                "{0}:{1}", "Unformatting error", message));
        }

        /// <summary>
        /// Values with fewer digits than the kind's limit are shown in full; larger ones are
        /// rounded and shortened with K, M, B or T. Example for OrderSize (limit 5): 1234567 gives
        /// tenPower 6, abbreviated power 6, rounding order -4 and multiplier -2, so floor(123.4567
        /// + 0.5) * 0.01 = 1.23, shown as "1.23M".
        /// </summary>
        private static string formatQuantity(double quantity, QuantityFormatKind formatOptions)
        {
            // Negative values are never abbreviated.
            if (quantity < 0)
            {
                return quantity.ToString(CultureInfo.CurrentCulture.NumberFormat);
            }

            int numberCountLimit = _symbolCountLimits[(int)formatOptions];

            int tenPower = (int)Math.Log10(quantity);
            if (tenPower < numberCountLimit)
            {
                return quantity.ToString(CultureInfo.CurrentCulture.NumberFormat);
            }
        
            // Abbreviations step by thousands, so the power is floored to a multiple of 3: 10^5
            // becomes 10^3 (K).
            var floorTenPower = tenPower % 3;
            int abbreviatedTenPower = tenPower - floorTenPower;
            
            // These two decide how many digits survive: round at roundingOrder, then rescale by
            // tenPowerMultiplier into units of the abbreviation. When floorTenPower equals limit -
            // 2, the multiplier is already 0 and no adjustment is made.
            int roundingOrder = numberCountLimit - tenPower - 2;
            int tenPowerMultiplier = -(numberCountLimit - floorTenPower - 2);
            if (tenPowerMultiplier != 0)
            {
                ++tenPowerMultiplier;
                --roundingOrder;
            }
            
            decimal resultOfQuantityDivision =
                (decimal)(Math.Floor(quantity * Math.Pow(10, roundingOrder) + ALMOST_HALF) *
                          Math.Pow(10, tenPowerMultiplier));
            // Rounding can carry into the next thousand; for example, Volume 999600 rounds to
            // 1000K, which this turns into 1M.
            if (resultOfQuantityDivision == 1000m)
            {
                resultOfQuantityDivision = Decimal.One;
                abbreviatedTenPower += 3;
            }

            // Powers above 12 have no letter and show OVERFLOW_VOLUME_TEXT.
            if (abbreviatedTenPower <= 12)
            {
                return string.Format(
                    SHORTENED_NUMBER_FORMAT, resultOfQuantityDivision, getLetterForTenPower(abbreviatedTenPower));
            }
            else 
            {
                return OVERFLOW_VOLUME_TEXT;
            }
        }

        private static string getLetterForTenPower(int power)
        {
            // With the current limits, formatQuantity only passes multiples of 3 from 3 to 12.
            if (power % 3 != 0)
            {
                throw new ArgumentException("Power should be multiple of 3");
            }

            if (_abbreviationByTenPower[power] == null)
            {
                //You should never get hear because we handle it above.
                return "T";
            }

            return (string)_abbreviationByTenPower[power]; 
        }

        private static int getTenPowerForLetter(string letter)
        {
            // Keys are case-sensitive, so "k" is unknown.
            if (_tenPowerByAbbreviation.Contains(letter))
            {
                return (int)_tenPowerByAbbreviation[letter];
            }

            processUnformatError("Unknown quantity modifier!");
            throw new ArgumentException("Unknown quantity modifier!");
        }

        static DisplayUtilities()
        {
            // Sized by the enum's name count and indexed by its int value, so QuantityFormatKind
            // values must run from 0 without gaps. A kind not set below keeps limit 0.
            _symbolCountLimits = new int[Enum.GetNames(typeof(QuantityFormatKind)).Length];
            _abbreviationByTenPower = new HybridDictionary();
            _tenPowerByAbbreviation = new HybridDictionary();

            // Set symbol limits
            _symbolCountLimits[(int)QuantityFormatKind.OrderSize] = 5;
            _symbolCountLimits[(int)QuantityFormatKind.DOMQuantity] = 5;
            _symbolCountLimits[(int)QuantityFormatKind.Volume] = 4;
            _symbolCountLimits[(int)QuantityFormatKind.Units] = 5;

            // Set abbreviations
            _abbreviationByTenPower[3] = "K";
            _abbreviationByTenPower[6] = "M";
            _abbreviationByTenPower[9] = "B";
            _abbreviationByTenPower[12] = "T";

            // "T" is displayed but not listed here, so it cannot be parsed back.
            _tenPowerByAbbreviation["K"] = 3;
            _tenPowerByAbbreviation["M"] = 6;
            _tenPowerByAbbreviation["B"] = 9;
        }
    }
}
