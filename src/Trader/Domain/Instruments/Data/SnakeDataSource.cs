namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    /// <summary>
    /// The data source of an instrument's snake (price line) display: the instrument whose prices it shows.
    /// </summary>
    public sealed class SnakeDataSource
    {
        public SnakeDataSource(IInstrument instrument)
        {
            Instrument = instrument;
        }

        /// <summary>
        /// Set only by the constructor, so a source never switches to another instrument.
        /// </summary>
        public IInstrument Instrument { get; private set; }
    }
}
