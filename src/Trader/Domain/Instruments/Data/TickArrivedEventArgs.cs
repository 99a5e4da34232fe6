using QUAREVIA.Market.Domain.Data.Quote;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    /// <summary>
    /// Contains all data of time-and-sales tick (trade).
    /// </summary>
    public sealed class TickArrivedEventArgs : InstrumentEventArgs
    {
        /// <summary>
        /// Trade.
        /// </summary>
        public readonly Trade Tick;

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="instrument">Instrument the trade is related to</param>
        /// <param name="tick">Trade</param>
        public TickArrivedEventArgs(IInstrument instrument, Trade tick)
            : base(instrument)
        {
            // The trade is stored as passed and cannot be replaced afterwards; a null tick is not
            // rejected here.
            Tick = tick;
        }
    }
}
