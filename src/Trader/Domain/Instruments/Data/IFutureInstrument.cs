using System;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    /// <summary>
    /// Provides data for future derivatives of general instrument
    /// </summary>
    public interface IFutureInstrument
    {
        /// <summary>
        /// Instrument contract month
        /// </summary>
        int ContractMonth { get; }

        /// <summary>
        /// Instrument contract year
        /// </summary>
        int ContractYear { get; }

        /// <summary>
        /// Instrument expiration date
        /// </summary>
        DateTime ExpirationDate { get; }

        /// <summary>
        /// Instrument expiration relative order
        /// </summary>
        int RelativeOrder { get; }

        /// <summary>
        /// Instrument underlying instrument ID
        /// </summary>
        int UnderlyingInstrumentId { get; }
    }
}
