/*
 * Classifies instrument symbols by prefix: "C." or "P." options, "F." futures, "X." FX. StartsWith
 * is case-sensitive here, and a null symbol throws.
 */
namespace QUAREVIA.Trader.Core.Utility
{
    public static class SymbolInfo
    {
        public static bool IsOption(string symbol)
        {
            return symbol.StartsWith("C.") || symbol.StartsWith("P.");
        }

        public static bool IsFuture(string symbol)
        {
            return symbol.StartsWith("F.");
        }

        public static bool IsFXInstrument(string symbol)
        {
            return symbol.StartsWith("X.");
        }

        public static bool IsFutureOrFX(string symbol)
        {
            return IsFuture(symbol) || IsFXInstrument(symbol);
        }
    }
}
