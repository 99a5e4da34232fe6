namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    /// <summary>
    /// Tells which state and day-bar properties of an instrument a master table update changed.
    /// </summary>
    public sealed class InstrumentPropertyChangedEventArgs : InstrumentEventArgs
    {
        /// <summary>
        /// The changed properties.
        /// </summary>
        public readonly InstrumentProperties Properties;

        /// <summary>
        /// The properties object is stored by reference, not copied, so listeners see any later
        /// change made to it.
        /// </summary>
        public InstrumentPropertyChangedEventArgs(IInstrument instrument, InstrumentProperties properties)
            : base(instrument)
        {
            Properties = properties;
        }
    }
}
