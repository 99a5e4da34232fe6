using System;
using System.Collections.Generic;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Provides utilities for operations with double values.
    /// </summary>
    public static class DoubleUtility
    {
        #region constants

        /// <summary>
        /// Exposes the tolerant Compare to sorted collections and sort calls.
        /// </summary>
        private sealed class DoubleComparer: IComparer<double>
        {
            int IComparer<Double>.Compare(Double x, Double y)
            {
                return DoubleUtility.Compare(x, y);
            }
        }

        /// <summary>
        /// Zero double, e.g. 0.0.
        /// </summary>
        public const double ZERO = 0.0;

        /// <summary>
        /// String representation of not available.
        /// </summary>
        public const String NotAvailable = "N/A";

        #endregion constants

        /// <summary>
        /// Gets the value that represents "null", that is -1e28
        /// </summary>
        public static double NullValue { get { return -1e28; } }
        /// <summary>
        /// Compare double value with the "null" value, that is with -1e28
        /// </summary>
        /// <param name="number">Number to compare</param>
        /// <returns>true if values equal, false - otherwise</returns>
        public static bool IsNull(double number) { return number == NullValue; }

        /// <summary>
        /// Checks and adds double values. If either one of value equals <see cref="NullValue"/>,
        /// returns <see cref="DoubleUtility.NullValue">NullValue</see>
        /// </summary>
        /// <param name="left">Left side</param>
        /// <param name="right">Right side</param>
        /// <returns>Sum of values</returns>
        public static double CheckAndAdd(double left, double right)
        {
            return (IsNull(left) || IsNull(right)) ? NullValue : left + right;
        }

        /// <summary>
        /// Checks and substracts double values. If either one of value equals <see cref="NullValue"/>,
        /// returns <see cref="DoubleUtility.NullValue">NullValue</see>
        /// </summary>
        /// <param name="left">Left side</param>
        /// <param name="right">Right side</param>
        /// <returns>Difference between values</returns>
        public static double CheckAndSubstract(double left, double right)
        {
            return (IsNull(left) || IsNull(right)) ? NullValue : left - right;
        }

        /// <summary>
        /// Checks and multiplies double values. If either one of value equals <see cref="NullValue"/>,
        /// returns <see cref="DoubleUtility.NullValue">NullValue</see>
        /// </summary>
        /// <param name="left">Left side</param>
        /// <param name="right">Right side</param>
        /// <returns>Product of values</returns>
        public static double CheckAndMultiply(double left, double right)
        {
            return (IsNull(left) || IsNull(right)) ? NullValue : left * right;
        }

        /// <summary>
        /// Checks and divides double values. If either one of value equals <see cref="NullValue"/>,
        /// returns <see cref="DoubleUtility.NullValue">NullValue</see>
        /// </summary>
        /// <param name="left">Left side</param>
        /// <param name="right">Right side</param>
        /// <returns>Quotient of values</returns>
        public static double CheckAndDivide(double left, double right)
        {
            // Only the sentinel is propagated. Division by zero still yields infinity or NaN, not
            // NullValue.
            return (IsNull(left) || IsNull(right)) ? NullValue : left / right;
        }

        /// <summary>
        /// Converts double to string
        /// </summary>
        /// <param name="number">Number to format</param>
        /// <param name="returnNA">Indicates if the "N/A" string need to be returned in case value is set to 
        /// <see cref="DoubleUtility.NullValue">NullValue</see></param>
        /// <returns>String representation of double with precission to second decimal digit</returns>
        public static string FormatDecimal(double number, bool returnNA)
        {
            if (IsNull(number))
                return returnNA ? NotAvailable : string.Empty;

            // N2 uses the current culture's group and decimal separators. For example, 1234.567
            // becomes "1,234.57" under en-US.
            return number.ToString("N2", CultureInfo.CurrentCulture);
        }
        
        /// <summary>
        /// Format double value to non-scientific notation. 
        /// Do not lose precision, 15 significant figures are used
        /// </summary>
        /// <param name="number">Number to format</param>
        /// <returns>String that represent number without scientific notation convention</returns>
        public static string FormatNonScientificInvariantCulture(double number)
        {
            // Up to 15 fractional digits, with trailing zeros dropped. For example, 1e-5 becomes
            // "0.00001" and 2.50 becomes "2.5".
            return number.ToString("0.###############", CultureInfo.InvariantCulture);
        }
        
        /// <summary>
        /// Compute epsilon for values.
        /// </summary>
        /// <param name="firstValue">First value</param>
        /// <param name="secondValue">Second value</param>
        /// <returns>Epsilon</returns>
        public static double EpsilonFor(double firstValue, double secondValue)
        {
            // The tolerance is relative, at 1e-12 of the smaller magnitude. Example: 1000 and
            // 1000.0000000005 give an epsilon of 1e-9 and a difference of 5e-10, so they compare
            // equal.
            double epsilon = Math.Min(Math.Abs(firstValue), Math.Abs(secondValue)) / 1e12;
            // If either value is 0, the epsilon falls to double.Epsilon, so comparisons against
            // zero are effectively exact.
            return epsilon > double.Epsilon ? epsilon : double.Epsilon;
        }

        /// <summary>
        /// Compare values.
        /// </summary>
        /// <param name="firstValue">First value</param>
        /// <param name="secondValue">Second value</param>
        /// <returns>-1, 1 or 0</returns>
        public static int Compare(double firstValue, double secondValue)
        {
            return Compare(firstValue, secondValue, EpsilonFor(firstValue, secondValue));
        }

        /// <summary>
        /// Compare nullable values.
        /// </summary>
        /// <param name="firstValue">First nullable value</param>
        /// <param name="secondValue">Second nullable value</param>
        /// <returns>-1, 1, Compare(first.Value, second.Value) or 0</returns>
        public static int Compare(double? firstValue, double? secondValue)
        {
            // Null sorts before any value, and two nulls are equal.
            if (firstValue == null && secondValue != null)
                return -1;
            if (firstValue != null && secondValue == null)
                return 1;
            if (firstValue == null && secondValue == null)
                return 0;
            return Compare(firstValue.Value, secondValue.Value);
        }

        /// <summary>
        /// Compare values.
        /// </summary>
        /// <param name="firstValue">First value</param>
        /// <param name="secondValue">Second value</param>
        /// <param name="epsilon">Epsilon</param>
        /// <returns>-1, 1 or 0</returns>
        public static int Compare(double firstValue, double secondValue, double epsilon)
        {
            // Zero and negative tolerances are rejected.
            if (epsilon < double.Epsilon) throw new ArgumentException("epsilon");

            // NaN and infinities bypass the tolerance because their difference is NaN or infinite.
            // CompareTo orders NaN below every number and equal to NaN.
            if (double.IsNaN(firstValue) || double.IsNaN(secondValue) ||
                double.IsInfinity(firstValue) || double.IsInfinity(secondValue))
            {
                return firstValue.CompareTo(secondValue);
            }

            return Math.Abs(firstValue - secondValue) < epsilon ? 0 :
                   firstValue > secondValue ? 1 : -1;
        }

        #region fields

        /// <summary>
        /// Comparer for doubles.
        /// </summary>
        public static readonly IComparer<double> Comparer = new DoubleComparer();

        #endregion fields
    }
}
