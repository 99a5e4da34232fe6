using System;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    /// <summary>
    /// Defines the state properties of an instrument
    /// </summary>
    [Flags]
    public enum InstrumentStatePropertyType
    {
        /// <summary>
        /// Bit flags; Bid | Ask = 3 marks a change on both sides in one value.
        /// </summary>
        None = 0,
        Bid = 1,
        Ask = 2,
        LastTradePrice = 4,
        LastTradeVolume = 8,
        LastTradeTime = 16,
        Bate = 32,
        IndicativeOpenPrice = 64,
        IndicativeOpenVolume = 128,
    }
}
