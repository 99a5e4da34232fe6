/*
 * Metadata for fixed income, forward and foreign exchange instruments that differs from its base
 * only in reporting CanHaveOte as true.
 */
namespace QUAREVIA.Trader.Domain.Instruments.Data.Metadata
{
    public sealed class TradableInstrumentMetadata : InstrumentMetadata
    {
        public TradableInstrumentMetadata(InstrumentMetadata instrumentMetadata) : base(instrumentMetadata)
        {
        }

        public override bool CanHaveOte
        {
            get { return true; }
        }
    }
}
