/*
 * Treats the ValueNotSet sentinel, double.MinValue and NaN as unset; any other value, infinities
 * included, counts as set.
 */
namespace QUAREVIA.Trader.Core.Utility {
  public static class DoubleUtil {
    public const double ValueNotSet = -1e+28;
    public const decimal ReservedNullValue = -1e+28m;

    public static bool IsValueSet(double valueToCheck) {
      return valueToCheck != DoubleUtil.ValueNotSet && valueToCheck != double.MinValue
          && !double.IsNaN(valueToCheck);
    }
  }
}
