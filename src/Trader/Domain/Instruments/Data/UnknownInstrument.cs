/*
 * Instrument with no behaviour of its own beyond Instrument, constructed from metadata exactly
 * like its base.
 */
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using System.Reflection;

[assembly: AssemblyVersion("7.2.303.0")]


namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    internal sealed class UnknownInstrument : Instrument
    {
        public UnknownInstrument(InstrumentMetadata metadata) : base(metadata)
        {
        }
    }
}
