/*
 * Event data carrying the integer id of an option series, set once in the constructor and
 * read-only afterwards.
 */
using System;

namespace QUAREVIA.Market.Domain.Metadata.Instrument.EventArgs
{
    public class OptionSeriesEventArgs : System.EventArgs
    {
        public readonly Int32 OptionSeriesId;

        public OptionSeriesEventArgs(Int32 optionSeriesId)
        {
            OptionSeriesId = optionSeriesId;
        }
    }
}
