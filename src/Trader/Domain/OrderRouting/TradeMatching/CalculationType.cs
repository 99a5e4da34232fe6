/*
 * Serializable choice of price basis: last trade or best bid/ask.
 */
using System;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching
{
    [Serializable]
    public enum CalculationType
    {
        LastTrade = 0,
        BestBidAsk = 1,
    }
}
