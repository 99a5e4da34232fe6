/*
 * Maps a TradesMatchingType to a new matcher for the account. FIFO gives the chronological matcher
 * and FIFOIntradayFirst the intraday-aware one. Any other value throws ArgumentException.
 */
using System;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Domain.OrderRouting.Account;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching 
{
	internal static class TradeMatcherFactory 
	{
		public static TradeMatcherBase GetTradeMatcher(IAccount account, TradesMatchingType tradesMatchingType) {
			switch (tradesMatchingType) 
			{
				case TradesMatchingType.FIFO:
					return new FIFOChronologicalTradeMatcher(account);
				case TradesMatchingType.FIFOIntradayFirst:
					return new FIFOIntradayAwareTradeMatcher(account);
			}

			throw new ArgumentException("Unknown trade matching algorithm", "tradesMatchingType");
		}
	}
}
