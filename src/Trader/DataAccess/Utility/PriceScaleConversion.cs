using System;
using System.Globalization;
using System.Linq;
using System.Text;

using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Resources;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.DataAccess.Utility
{
	/// <summary>
	/// Bi-directional scaled price conversion to/from decimal or fractional representation for display.
	/// </summary>
	public sealed class PriceScaleConversion
	{
		#region Public static methods

		/// <summary>
		/// Converts a double type Entered Price to a decimal Price aligned to a Tick.
		/// </summary>
		/// <param name="dblPrice">Price to use.</param>
		/// <param name="tickSize">The smallest interval a price can be aligned to and still be valid by the exchange.</param>
		/// <returns>Converted value of the Price aligned to the Tick.</returns>
		/// <remarks>
		/// The absolute price is rounded to the nearest whole number of ticks and the sign is restored afterwards.
		/// </remarks>
		public static decimal ConvDoublePriceToDecimalByTickSize(double dblPrice, decimal tickSize)
		{
			return tickSize * Math.Sign(dblPrice) *
				   (decimal)Math.Round(Math.Abs(dblPrice) / (double)tickSize);
		}

		/// <summary>
		/// Converts a double type Entered Price to a decimal Price aligned to a Tick.
		/// </summary>
		/// <param name="dblPrice">Price to use.</param>
		/// <param name="priceScale">
		/// How much to divide by or multiply by price to get it to its sig fig position.
		/// This is aligned to the implied decimal point in decimal representation style price,
		/// OR the zero-indexed (0-x) fractional range of a fractional representation style price.
		/// <see cref="_decimalDivisors"/>
		/// <see cref="_fullFractMultipliers"/>
		/// </param>
		/// <returns>Converted value of the Price aligned to the Tick.</returns>
		public static decimal ConvDoublePriceToDecimalByScale(double dblPrice, int priceScale) 
		{
			double dPrice = Math.Abs(dblPrice);
			if (priceScale >= _decimalDivisors.Length)
			{
				int idxFractional = priceScale - _decimalDivisors.Length;
				var mul = _fullFractMultipliers[idxFractional];
				return (decimal)Math.Round(dPrice * mul) / mul * Math.Sign(dblPrice);
			}
			return Decimal.Truncate(
				Math.Round((decimal)dPrice, priceScale + 1) / _decimalDivisors[priceScale]
				) * _decimalDivisors[priceScale] * Math.Sign(dblPrice);
		}

		/// <summary>
		/// Convert the provided price to an integral value representing a decimal-based or fractional price,
		/// depending on the given priceScale, and return it as a string for display.
		/// </summary>
		/// <param name="price">The price in "Scaled.Price" format.</param>
		/// <param name="priceScale">The number of decimal places to shift the price for
		/// the conversion. Range is 0-31, inclusive.
		/// <see cref="_decimalDivisors"/>
		/// <see cref="_fractionalMultipliers"/>
		/// </param>
		/// <param name="minTickSize">The minTickSize from the instrument.</param>
		/// <param name="roundingAllowed">Indicates whether the conversion is allowed to round
		/// prices into its final value (when true), or must strictly truncate prices if necessary (when false).</param>
		/// <returns>The shifted integral price as an invariant culture string, or a message
		/// with the raw price if the price scale is not supported.</returns>
		public static string ToDisplayPrice(ScaledPrice price, int priceScale, decimal minTickSize, bool roundingAllowed)
		{
			long? numerator = ToDisplayIntegerPrice(price, priceScale, minTickSize, roundingAllowed);
			return numerator == null ?
				string.Format("{0} (raw: {1})", ResourceUtility.GetString("DataAccess.PriceRepresentationWithUnsupportedPriceScale"),
							  price.DecimalPrice) :
				numerator.Value.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Convert the provided price to an integral value representing a decimal-based or fractional price,
		/// depending on the given priceScale. If the price scale is not supported, an error is logged
		/// and null is returned.
		/// </summary>
		/// <param name="price">The price in "Scaled.Price" format.</param>
		/// <param name="priceScale">The number of decimal places to shift the price for
		/// the conversion. Range is 0-31, inclusive.
		/// <see cref="_decimalDivisors"/>
		/// <see cref="_fractionalMultipliers"/>
		/// </param>
		/// <param name="minTickSize">The minTickSize from the instrument.</param>
		/// <param name="roundingAllowed">Indicates whether the conversion is allowed to round
		/// prices into its final value (when true), or must strictly truncate prices if necessary (when false).</param>
		/// <returns>The price as a shifted integral value, or null if an invalid scale is provided. 
		/// The caller must divide all returned values by 10^priceScale and use a period
		/// to place the decimal point when formatting for display, when priceScale
		/// is a decimal price scale. For a fractional price scale the last digits
		/// hold the fractional part and the leading digits hold the integral part.</returns>
		public static long? ToDisplayIntegerPrice(ScaledPrice price, int priceScale, decimal minTickSize, bool roundingAllowed)
		{
			string message;
			if (priceScale < 0 || priceScale > 31)
			{
				message = String.Format("[ToDisplayIntegerPrice] PriceScale must be between 0 and 31. Actual: '{0}'.", priceScale);
				ComponentHome<ILogger>.GetComponent().Error(message);
				return null;
			}
			if (priceScale >= _decimalDivisors.Length)
			{
				if (priceScale >= 25 && priceScale <= 27)
				{
					message = String.Format("{0}[ToDisplayIntegerPrice] Unsupported price scale '{1}'.", Environment.NewLine, priceScale)
							  + String.Format("{0}The following scales are not used: ", Environment.NewLine)
							  + String.Format("{0}1/512 - TwoMinusNine - 109(25). ", Environment.NewLine)
							  + String.Format("{0}1/1024 - TwoMinusTen - 110(26). ", Environment.NewLine)
							  + String.Format("{0}1/4 of 1/64 - QuarterSixtyFourths - 205(27).", Environment.NewLine);
					ComponentHome<ILogger>.GetComponent().Error(message);
					return null;
				}
				return formatFractionalPart(price, priceScale - _decimalDivisors.Length, roundingAllowed);
			}
			decimal priceScaleDivisor = _decimalDivisors[priceScale];
			decimal scaledPrice = ScaledPrice.GetDecimalPriceSafe(price) / priceScaleDivisor;
			// Check if the minimum tick size is a half of the price scale step and do a rounding adjustment if needed.
			if (!DecimalUtilities.IsNull(minTickSize) && isMinTickSizeHalvesOfPriceScale(minTickSize, priceScaleDivisor))
			{
				minTickSize /= priceScaleDivisor;
				// align the price to the min tick size so that formatting is accurate without consideration by the consumer.
				scaledPrice = Decimal.Truncate(roundDecimal(scaledPrice / minTickSize) * minTickSize);
			}
			return roundOrTruncate(scaledPrice, roundingAllowed);
		}

		/// <summary>
		/// Get the fraction and base values for the given price scale.
		/// </summary>
		/// <param name="priceScale">Price scale. Range is 0-31.</param>
		/// <param name="scaleFraction">The fraction value of the scale; 1 for decimal or invalid scales.</param>
		/// <param name="scaleBase">The base value of the scale; 1 for invalid scales.</param>
		public static void ScaleToFractional(int priceScale, out uint scaleFraction, out ulong scaleBase)
		{
			if (priceScale < 0 || priceScale > 31)
			{
				scaleFraction = 1;
				scaleBase = 1;
				return;
			}
			if (priceScale >= _decimalDivisors.Length)
			{
				if (priceScale >= 26 && priceScale <= 27)
				{
					string message = string.Format(
						"[ScaleToFractional] Price Scales 26-27 not defined, are never used. Actual: '{0}'", priceScale);
					ComponentHome<ILogger>.GetComponent().Error(message);	
				}
				int iDivisor = priceScale - _decimalDivisors.Length;
				scaleFraction = _scaleFractionBinary[iDivisor];
				scaleBase = _scaleBaseBinary[iDivisor];
				return;
			}
			decimal priceScaleDivisor = _decimalDivisors[priceScale];
			scaleFraction = 1;
			scaleBase = (ulong)(Decimal.One / priceScaleDivisor);
		}

		/// <summary>
		/// Convert a string to its corresponding scaled integer value based on its
		/// priceScale. For instance, "123.4567" in the CME would return a value of 
		/// 1234567 because the priceScale is 4.
		/// </summary>
		/// <param name="entered">"123.4567" in the CME.</param>
		/// <param name="priceScale">S.e. <see cref="_decimalDivisors"/>,
		/// <see cref="_fractionalMultipliers"/>. Supported range is 0-31.
		/// </param>
		/// <returns>A decimal price equal to input entered price * 10^priceScale.</returns>
		/// <exception cref="InvalidPriceInputException" >If the price conversion is not possible.</exception>
		/// <exception cref="ArgumentOutOfRangeException"/>
		public static ScaledPrice ToScaledPrice(string entered, int priceScale)
		{
			if (priceScale < 0 || priceScale > 31)
			{
				throw new ArgumentOutOfRangeException("priceScale", "priceScale must be between 0 and 31");
			}

			decimal retVal;
			try
			{
				if (priceScale >= _decimalDivisors.Length)
				{
					bool isNegative = false;
					entered = entered.Trim();
					if (entered.StartsWith("-"))
					{
						entered = entered.Substring(1, entered.Length - 1);
						entered = entered.TrimStart();
						isNegative = true;
					}

					int fractionalPriceScale = priceScale - _decimalDivisors.Length;
					int fractionWidth = _fractionalWidth[fractionalPriceScale];
					int fractionalMultiplier = _fractionalMultipliers[fractionalPriceScale];

					int fractions;
					if (fractionWidth == 0)
					{
						fractions = 0;
					}
					else if (entered.Length <= fractionWidth)
					{
						fractions = int.Parse(entered);
					}
					else
					{
						fractions = int.Parse(entered.Substring(entered.Length - fractionWidth, fractionWidth));
					}
					int integerPart = 0;
					if (entered.Length > fractionWidth)
					{
						integerPart = int.Parse(entered.Substring(0, entered.Length - fractionWidth));
					}
					if (IsInvalidNumberOfTicks(fractions / 10, fractionalPriceScale))
					{
						throw new Exception("Invalid number of ticks in fractional part of price");
					}

					decimal fractionsFullScale;
					switch (fractionalPriceScale)
					{
						case (int)FractionalPriceScale.Halves:
							fractionsFullScale = lastDigitToHalves(fractions);
							break;
						case (int)FractionalPriceScale.Quarters:
							fractionsFullScale = lastDigitToQuarters(fractions);
							break;
						case (int)FractionalPriceScale.HalfSixtyFourths:
						case (int)FractionalPriceScale.HalfThirtySeconds:
							fractionsFullScale = (lastDigitToHalves(fractions % 10) + (fractions / 10)) / fractionalMultiplier;
							break;
						case (int)FractionalPriceScale.EighthThirtySeconds:
							fractionsFullScale = (lastDigitToEights(fractions % 10) + (fractions / 10)) / fractionalMultiplier;
							break;
						case (int)FractionalPriceScale.QuarterThirtySeconds:
							fractionsFullScale = (lastDigitToQuarters(fractions % 10) + (fractions / 10)) / fractionalMultiplier;
							break;
						default:
							fractionsFullScale = (decimal)fractions / fractionalMultiplier;
							break;
					}

					fractionsFullScale += integerPart;
					retVal = isNegative ? Decimal.Negate(fractionsFullScale) : fractionsFullScale;
				}
				else
				{
					decimal priceScaleDivisor = _decimalDivisors[priceScale];
					retVal = Decimal.Parse(entered) * priceScaleDivisor;
				}
			}
			catch (Exception ex)
			{
				throw new InvalidPriceInputException(
					String.Format("Entered price {0} does not conform to price format specification for this instrument: {1}", entered, ex.Message));
			}

			ScaledPrice price = ScaledPrice.CreateScaledPriceSafe(retVal);
			if (price == null)
			{
				throw new InvalidPriceInputException(string.Format("{0} was translated to a null.", entered));
			}
			return price;
		}

		/// <summary>
		/// Convert a string to its corresponding scaled integer value based on its
		/// priceScale. For instance, "123.4567" in the CME would return a value of
		/// 1234567 because the priceScale is 4.
		/// </summary>
		/// <param name="entered">"123.4567" in the CME.</param>
		/// <param name="priceScale">S.e. <see cref="_decimalDivisors"/>,
		/// <see cref="_fractionalMultipliers"/>. Supported range is 0-31.
		/// </param>
		/// <param name="minTickSize">The minTickSize from the instrument.</param>
		/// <returns>A Scaled price equal to input entered price * 10^priceScale.</returns>
		/// <exception cref="InvalidPriceInputException" >If the ToScaledPrice() pricing isn't possible,
		/// or if the price provided is invalid in conjuction with the supplied minimum tick size.</exception>
		/// <exception cref="ArgumentOutOfRangeException"/>
		public static ScaledPrice ToScaledPrice(string entered, int priceScale, decimal minTickSize)
		{
			if (priceScale < (_decimalDivisors.Length - 1) && isMinTickSizeHalvesOfPriceScale(minTickSize, _decimalDivisors[priceScale]))
			{
				if (entered.EndsWith("2") || entered.EndsWith("7"))
				{
					entered += "5";
					++priceScale;
				}
			}
			ScaledPrice firstEnteredPrice = ToScaledPrice(entered, priceScale);
			decimal numberOfTicks = Math.Abs(ScaledPrice.GetDecimalPriceSafe(firstEnteredPrice)) / minTickSize;
			if (Decimal.Floor(numberOfTicks) != numberOfTicks)
			{
				throw new InvalidPriceInputException(string.Format("{0} cannot be represented evenly using the minimum tick size of {1}",
																   ScaledPrice.GetDecimalPriceSafe(firstEnteredPrice),
																   minTickSize));
			}
			return firstEnteredPrice;
		} 

		#endregion

		#region Support - private methods

		private static long roundOrTruncate(decimal value, bool roundingAllowed)
		{
			return (long)(roundingAllowed ? roundDecimal(value) : Decimal.Truncate(value));
		}

		private const decimal ALMOST_HALF = 0.499999m;

		private static decimal roundDecimal(decimal value)
		{
			return Math.Sign(value) * (decimal)Math.Floor(Math.Abs(value) + ALMOST_HALF);
		}

		private static long formatFractionalPart(ScaledPrice price, int fractionalScale, bool roundingAllowed)
		{
			decimal decPrice = ScaledPrice.GetDecimalPriceSafe(price);
			long integral;
			long numerator;
			roundAndSplitScaledPrice(Math.Abs(decPrice), fractionalScale, roundingAllowed, out integral, out numerator);
			long fraction;
			if (integral != 0)
			{
				fraction = fractionalScale == 0 ? integral
						    : (long)((decimal)integral / _decimalDivisors[_fractionalWidth[fractionalScale]] + numerator);
			}
			else
			{
				fraction = numerator;
			}
			return Math.Sign(decPrice) * fraction;
		}

		/// <summary>
		/// Checks whether the minimum tick size is a half of the price scale step.
		/// </summary>
		/// <param name="minTickSize">The minimum tick size.</param>
		/// <param name="priceScale">The decimal divisor of the price scale.</param>
		/// <returns>True if the ratio of the tick size and the divisor has a fractional part of 0.5.</returns>
		private static bool isMinTickSizeHalvesOfPriceScale(decimal minTickSize, decimal priceScale)
		{
			var tickToScaleRatio = minTickSize / priceScale;
			return 0.5m == tickToScaleRatio - Math.Floor(tickToScaleRatio);
		}

		private static decimal lastDigitToHalves(int lastDigit)
		{
			return lastDigit < 5 ? 0 : 0.5m;
		}

		private static decimal lastDigitToQuarters(int lastDigit)
		{
			return _intToQuarters[lastDigit];
		}

		private static decimal lastDigitToEights(int lastDigit)
		{
			return _intToEights[lastDigit];
		}

		#endregion Support methods

		#region Local constants, tables, and enumerations

		/// <summary>
		/// Properly divides up a decimal value into its integral value and fractional numerator.
		/// </summary>
		/// <param name="scale">Price scale typically contained in _fractionalMultipliers and _fractionalWidth.</param>
		/// <param name="integral">The integral part of original decimal value, to be modified.</param>
		/// <param name="numerator">The fractional part of original decimal value, to be modified.</param>
		/// <param name="absolutePrice">The original decimal value (absolute only, sign doesn't affect).</param>
		/// <param name="isRounding">Whether truncation or rounding is to be used.</param>
		private static void roundAndSplitScaledPrice(decimal absolutePrice, int scale,
													 bool isRounding, out long integral, out long numerator)
		{
			integral = (long)Math.Floor(absolutePrice);
			// remainder
			decimal leftover = absolutePrice - integral;
			const long tenthsPerUnit = 10;
			switch ((FractionalPriceScale)scale)
			{
				case FractionalPriceScale.Halves:
				case FractionalPriceScale.Quarters:
					long leftoverInTenths = roundOrTruncate(leftover * tenthsPerUnit, isRounding);
					numerator = getFractionalPartForHalvesOrQuarters(ref integral, leftoverInTenths,
																	 isRounding, scale == (int)FractionalPriceScale.Halves);
					break;
				case FractionalPriceScale.HalfSixtyFourths:
				case FractionalPriceScale.EighthThirtySeconds:
				case FractionalPriceScale.QuarterThirtySeconds:
				case FractionalPriceScale.HalfThirtySeconds:
					// A combo of halves/quarters/eights.
					numerator = getFractionalPartForHalvesOrQuartersOfParts(scale, ref integral, leftover,
																			isRounding, true);
					break;
				default:
					numerator = getFractionalPartForHalvesOrQuartersOfParts(scale, ref integral, leftover,
																			isRounding, false);
					break;
			}
		}

		private static long getFractionalPartForHalvesOrQuarters(ref long integral, long numerator, bool isRounding, bool isHalves)
		{
			numerator = isHalves ?
						(isRounding ? _halvesRounded[numerator] : _halvesTruncated[numerator])
						: (isRounding ? _quartersRounded[numerator] : _quartersTruncated[numerator]);
			checkOverflow(ref integral, ref numerator, 10);
			return numerator;
		}

		private static long getFractionalPartForHalvesOrQuartersOfParts(int scale, ref long integral, decimal remainder,
																		bool isRounding, bool hasParts)
		{
			int numberOfParts = _fractionalMultipliers[scale];
			decimal multipliedDecimal = remainder * numberOfParts;
			decimal partsLeftover;
			long numerator;
			if (hasParts) // E.G. eights in 32nds, etc.
			{
				partsLeftover = multipliedDecimal - Decimal.Truncate(multipliedDecimal);
				partsLeftover = Decimal.Truncate(8 * partsLeftover + ALMOST_HALF);
				// if we need to roll into the next whole number, do so exactly
				if (partsLeftover >= 8)
				{
					partsLeftover = 0;
					multipliedDecimal += 1;
				}
				numerator = (long)Decimal.Truncate(multipliedDecimal);
				checkOverflow(ref integral, ref numerator, numberOfParts);
				numerator = numerator * 10
							+ _eightsConverted[(int)Decimal.Truncate(partsLeftover)];
			}
			else
			{
				numerator = roundOrTruncate(multipliedDecimal, isRounding);
				checkOverflow(ref integral, ref numerator, numberOfParts);
			}
			return numerator;
		}

		private static void checkOverflow(ref long integral, ref long fractional, long numberOfParts)
		{
			while (fractional >= numberOfParts)
			{
				fractional -= numberOfParts;
				++integral;
			}
		}

		private static bool IsInvalidNumberOfTicks(int fractionalSize, int fractionalScale)
		{
			return IsInvalidNumberOfTicksInThirtySeconds(fractionalSize, fractionalScale) ||
				   IsInvalidNumberOfTicksInSixtyFourths(fractionalSize, fractionalScale);
		}

		private static bool IsInvalidNumberOfTicksInThirtySeconds(int fractionalSize, int fractionalScale)
		{
			return (fractionalScale == (int)FractionalPriceScale.EighthThirtySeconds ||
			       (fractionalScale == (int)FractionalPriceScale.QuarterThirtySeconds ||
				   fractionalScale == (int)FractionalPriceScale.HalfThirtySeconds))
				   && !(fractionalSize / 32 < 1);
		}

		private static bool IsInvalidNumberOfTicksInSixtyFourths(int numberoOfTicks, int fractionalScale)
		{
			return fractionalScale == (int)FractionalPriceScale.HalfSixtyFourths && !(numberoOfTicks / 64 < 1);
		}
		
		/// <summary>
		/// Fractional price scales, as offsets from the first fractional price scale.
		/// </summary>
		private enum FractionalPriceScale
		{
			Halves = 1,
			Quarters = 2,
			HalfSixtyFourths = 12,
			EighthThirtySeconds = 13,
			QuarterThirtySeconds = 14,
			HalfThirtySeconds = 15
		}

		private static readonly decimal[] _decimalDivisors = 
			{
				1, 0.1m, 0.01m, 0.001m, 0.0001m, 0.00001m, 0.000001m, 0.0000001m, 0.00000001m,
				0.000000001m, 0.0000000001m, 0.00000000001m, 0.000000000001m, 0.0000000000001m,
				0.00000000000001m, 0.000000000000001m,
			};

		private static readonly uint[] _scaleBaseBinary =
			{
				1,
				2,
				4,
				8,
				16,
				32,
				64,
				128,
				256,
				512,
				1024,
				64,
				64,
				32,
				32,
				32
			};

		private static readonly uint[] _scaleFractionBinary =
			{
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1 ,
				1,
				4,
				2,
				8,
				4,
				2
			};

		private static readonly int[] _fractionalMultipliers =
			{
				1, 2, 4, 8,
				16, 32, 64, 128, 256,
				//undefined spacer holders
				1, 1, 1,
				64, 32, 32, 32
		};

		// undefined spacer multipliers have a value of 1.
		private static readonly int[] _fullFractMultipliers =
			{
				1, 2, 4, 8,
				16, 32, 64, 128, 256,
				1, 1, 1, // undefined spacer holders
				128,
				256, 128,
				64
		};

		private static readonly int[] _fractionalWidth =
			{
				0, 1, 1, 1, 2, 2, 2, 3, 3,
				0, 0, 0, 
				3, 3, 3, 3
		};

		private static readonly decimal[] _intToQuarters =
			{
				0, 0.0m, 0.25m, 0.25m, 0.5m, 0.5m, 0.75m, 0.75m, 0.75m, 0.75m
		};

		private static readonly decimal[] _intToEights =
			{
				0, 0.125m, 0.25m, 0.375m, 0.375m, 0.5m, 0.625m, 0.75m, 0.875m, 0.875m
		};

		// indexable constants for frac scale <-> decimal conversion, expressed as ticks fractional in its numerator.
		private static readonly long[] _halvesRounded = { 0, 0, 0, 5, 5, 5, 5, 5, 10, 10, 10 },
									   _halvesTruncated = { 0, 0, 0, 0, 0, 5, 5, 5, 5, 5 },
									   _quartersRounded = { 0, 0, 2, 2, 5, 5, 5, 7, 7, 10, 10 },
									   _quartersTruncated = { 0, 0, 2, 2, 2, 5, 5, 7, 7, 7 },
									   _eightsConverted = { 0, 1, 2, 4, 5, 6, 7, 9 };

		#endregion Local constants, tables, and enumerations
	}
}
