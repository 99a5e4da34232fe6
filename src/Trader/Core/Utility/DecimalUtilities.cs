/*
 * Uses one fixed decimal as a null sentinel for arithmetic, exposed through NullValue and tested
 * with IsNull.
 */
namespace QUAREVIA.Trader.Core.Utility {
  public static class DecimalUtilities {
    private static readonly decimal _nullValue = new decimal(-1, -1, -1, true, 0);

    public static decimal NullValue {
      get {
        return _nullValue;
      }
    }

    public static bool IsNull(this decimal number) {
      return number == _nullValue;
    }

    public static decimal CheckAndDivide(decimal left, decimal right) {
      // If either operand is the sentinel, the result is the sentinel; a zero divisor still throws
      // DivideByZeroException.
      if (!IsNull(left) && !IsNull(right)) {
        return left / right;
      }

      return _nullValue;
    }
  }
}
