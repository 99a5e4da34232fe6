using System;
using QUAREVIA.Trader.Core.Events;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    /// <summary>
    /// Carries the new metadata of an instrument, or the exception that its resolution ended with.
    /// </summary>
    public sealed class MetadataChangedEventArgs : QUAREVIAEventArgs
    {
        private readonly InstrumentMetadata _metadata;

        public MetadataChangedEventArgs(InstrumentMetadata metadata)
        {
            _metadata = metadata;
            // InstrumentId is read from the metadata, so this constructor needs non-null metadata.
            // The exception constructor takes the id separately because no metadata exists then.
            InstrumentId = metadata.InstrumentID;
        }

        public MetadataChangedEventArgs(int instrumentId, Exception exception)
            : base(exception)
        {
            InstrumentId = instrumentId;
        }

        public int InstrumentId { get; private set; }

        public InstrumentMetadata Metadata { get { CheckValid(); return _metadata; } }
    }
}
