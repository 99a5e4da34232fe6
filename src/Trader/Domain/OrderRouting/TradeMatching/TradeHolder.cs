/*
 * Wraps one trade during matching and tracks how much of its long or short quantity is still
 * unpaired, leaving the trade itself unchanged.
 */
namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching
{
    internal sealed class TradeHolder
    {
        public readonly ITradeInternal Trade;
        public int RemainingQuantity;

        public TradeHolder(ITrade trade)
        {
            Trade = (ITradeInternal)trade;
            // A trade has exactly one non-zero side, so this picks whichever side holds the size:
            // long 5 and short 0 give 5.
            RemainingQuantity = (trade.LongValue > 0) ? trade.LongValue : trade.ShortValue;
        }
    }
}
