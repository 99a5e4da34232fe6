using System;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    /// <summary>
    /// Defines the day bar properties of an instrument
    /// </summary>
    [Flags]
    public enum InstrumentBarPropertyType
    {
        /// <summary>
        /// Each value is a separate bit, so several changed bar fields combine into one mask, for
        /// example High | Low = 6.
        /// </summary>
        None = 0,
        Open = 1,
        High = 2,
        Low = 4,
        Close = 8,
        Settlement = 16,
        TimeOfSettlement = 32,
        DailyVolume = 64,
        TradingDate = 128,
    }
}
