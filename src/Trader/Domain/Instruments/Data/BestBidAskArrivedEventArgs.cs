using QUAREVIA.Market.Domain.Data.Quote;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    /// <summary>
    /// Contains the best bid and ask that arrived for an instrument.
    /// </summary>
    public sealed class BestBidAskArrivedEventArgs : InstrumentEventArgs
    {
        /// <summary>
        /// Best bid and ask.
        /// </summary>
        public readonly BestBidAsk BestBidAsk;

        /// <summary>
        /// The field reference is fixed at construction.
        /// </summary>
        public BestBidAskArrivedEventArgs(IInstrument instrument, BestBidAsk bestBidAsk)
            : base(instrument)
        {
            BestBidAsk = bestBidAsk;
        }
    }
}
