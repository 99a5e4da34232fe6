/*
 * Serializable trade matching orders: plain FIFO, or FIFO with intraday trades first.
 */
using System;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching
{
    [Serializable]
    public enum TradesMatchingType
    {
        FIFO = 0,
        FIFOIntradayFirst = 1,
    }
}
