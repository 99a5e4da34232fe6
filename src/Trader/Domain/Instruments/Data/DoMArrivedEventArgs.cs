using QUAREVIA.Market.Domain.Data.Quote;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    /// <summary>
    /// Contains the depth-of-market quote (snapshot or change) that arrived for an instrument.
    /// </summary>
    public sealed class DoMArrivedEventArgs : InstrumentEventArgs
    {
        /// <summary>
        /// Depth of market.
        /// </summary>
        public readonly DoM DoM;

        /// <summary>
        /// The quote is passed on as it arrived, whether it is a full snapshot or a change; the
        /// field is set once here.
        /// </summary>
        public DoMArrivedEventArgs(IInstrument instrument, DoM dom)
            : base(instrument)
        {
            DoM = dom;
        }
    }
}
