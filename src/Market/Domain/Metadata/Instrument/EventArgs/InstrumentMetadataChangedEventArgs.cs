/*
 * Event data naming the instrument whose metadata changed, by its integer InstrumentId, set once
 * in the constructor.
 */
using System;

namespace QUAREVIA.Market.Domain.Metadata.Instrument.EventArgs
{
    public class InstrumentMetadataChangedEventArgs : System.EventArgs
    {
        public readonly Int32 InstrumentId;

        public InstrumentMetadataChangedEventArgs(Int32 instrumentId)
        {
            InstrumentId = instrumentId;
        }
    }
}
