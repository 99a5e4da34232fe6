/*
 * Derives and memoizes, in two static dictionaries, the base symbol of a full symbol and the
 * alternative name that swaps a leading put or call letter. Each result is computed once per input
 * and reused until Clear empties both dictionaries. GetBaseSymbolForPreferences returns the
 * alternative name for put symbols and the base symbol for all others.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement
{
	static class RequestedSymbolsCache
	{
		public static string GetBaseSymbol(string symbol)
		{
			string baseSymbol;
			// A null symbol makes the dictionary lookup throw ArgumentNullException.
			if (!_requestedBaseSymbols.TryGetValue(symbol, out baseSymbol))
			{
				baseSymbol = calculateBaseSymbol(symbol);
				_requestedBaseSymbols[symbol] = baseSymbol;
			}
			return baseSymbol;
		}

		public static string GetAlternativeName(string symbol)
		{
			string baseSymbol = GetBaseSymbol(symbol);
			string alternativeName;
			if (!_requestedAlternativeNames.TryGetValue(baseSymbol, out alternativeName))
			{
				alternativeName = calculateAlternativeName(baseSymbol);
				_requestedAlternativeNames[baseSymbol] = alternativeName;
			}
			return alternativeName;
		}

		public static string GetBaseSymbolForPreferences(string symbol)
		{
			// A put symbol such as "P.US.X" resolves to its call counterpart "C.US.X", taken from
			// its base symbol.
			if (isSymbolPut(symbol)) { return GetAlternativeName(symbol); }
			return GetBaseSymbol(symbol);
		}

		public static void Clear()
		{
			_requestedBaseSymbols.Clear();
			_requestedAlternativeNames.Clear();
		}

		#region Private Methods

		private static bool isSymbolPut(string symbol)
		{
			if (string.IsNullOrEmpty(symbol)) { return false; }
			string inCaps = symbol.ToUpper(CultureInfo.InvariantCulture);
			// Requires more than two characters, with 'P' in either case followed by a dot.
			return inCaps.Length > 2 && inCaps[1] == SEPARATOR_SYMBOL && inCaps[0] == CHAR_FOR_PUT;
		}

		private static string calculateAlternativeName(string symbol)
		{
			// The first letter is swapped case-insensitively while the rest keeps its case, so
			// "p.US.X" becomes "C.US.X"; a first letter other than P or C gives an empty string.
			if (symbol.Length < 2 || symbol[1] != SEPARATOR_SYMBOL) { return string.Empty; }
			char firstChar = symbol.ToUpper(CultureInfo.InvariantCulture)[0];
			if (CHAR_FOR_PUT == firstChar) { return CHAR_FOR_CALL + symbol.Substring(1); }
			if (CHAR_FOR_CALL == firstChar) { return CHAR_FOR_PUT + symbol.Substring(1); }
			return string.Empty;
		}

		/// <summary>
		/// Keeps the text before the third dot, for example "F.US.EPZ.X" becomes "F.US.EPZ". A
		/// symbol with no dot gets the prefix, so "EP" becomes "F.US.EP". Symbols with one or two
		/// dots, and the empty string, are returned unchanged.
		/// </summary>
		private static string calculateBaseSymbol(string symbol)
		{
			int separatorNumber = 0;
			int index = 0;
			for (; index < symbol.Length && separatorNumber < LAST_SEPARATOR_NUMBER; ++index)
			{
				if (SEPARATOR_SYMBOL == symbol[index]) { ++separatorNumber; }
			}
			if (separatorNumber == LAST_SEPARATOR_NUMBER)
			{
				// The loop has already moved past the third dot, so stepping back places the cut
				// on the dot itself.
				--index;
				return symbol.Remove(index, symbol.Length - index);
			}
			if (separatorNumber == 0 && !string.IsNullOrEmpty(symbol)) { return SYMBOL_PREFIX + symbol; }
			return symbol;
		}

		#endregion

		private static readonly IDictionary<string, string> _requestedBaseSymbols = new Dictionary<string, string>();
		private static readonly IDictionary<string, string> _requestedAlternativeNames = new Dictionary<string, string>();

		private const char CHAR_FOR_PUT = 'P';
		private const char CHAR_FOR_CALL = 'C';
		private const int LAST_SEPARATOR_NUMBER = 3;
		private const char SEPARATOR_SYMBOL = '.';
		private const string SYMBOL_PREFIX = "F.US.";
	}
}
