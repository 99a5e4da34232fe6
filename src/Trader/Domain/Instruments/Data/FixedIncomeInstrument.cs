/*
 * Represents a fixed-income instrument that adds nothing to the base instrument beyond passing its
 * metadata to the base constructor.
 */
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    internal sealed class FixedIncomeInstrument : Instrument
    {
        public FixedIncomeInstrument(InstrumentMetadata metadata)
            : base(metadata)
        {
        }
    }
}
