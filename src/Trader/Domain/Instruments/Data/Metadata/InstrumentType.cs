namespace QUAREVIA.Trader.Domain.Instruments.Data.Metadata
{
    /// <summary>
    /// Possible InstrumentTypes
    /// </summary>
    public enum InstrumentType
    {
        /// <summary>
        /// Cash 0
        /// </summary>
        Cash = 0,

        /// <summary>
        /// Equity 1
        /// </summary>
        Equity = 1,

        /// <summary>
        /// FixedIncome 2
        /// </summary>
        FixedIncome = 2,

        /// <summary>
        /// GovernmentReport 3
        /// </summary>
        GovernmentReport = 3,

        /// <summary>
        /// Metric 4
        /// </summary>
        Metric = 4,

        /// <summary>
        /// ForeignExchange 5
        /// </summary>
        ForeignExchange = 5,

        /// <summary>
        /// Future 6
        /// </summary>
        Future = 6,

        /// <summary>
        /// Forward 8
        /// </summary>
        Forward = 8,

        /// <summary>
        /// SpreadAndSwap 9
        /// </summary>
        SpreadAndSwap = 9,

        /// <summary>
        /// NonGovernmentReport 10
        /// </summary>
        NonGovernmentReport = 10,

        /// <summary>
        /// Market Option Put 11
        /// </summary>
        Put = 11,

        /// <summary>
        /// Market Option Call 12
        /// </summary>
        Call = 12,

        /// <summary>
        /// Other 30
        /// </summary>
        Other = 30,
    }
}
