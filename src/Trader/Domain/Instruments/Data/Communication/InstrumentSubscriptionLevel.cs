using System.Diagnostics.CodeAnalysis;

namespace QUAREVIA.Trader.Domain.Instruments.Data.Communication
{
    /// <summary>
    /// Defines an possible error level codes for <see cref="IInstrument"/> object instead of standard error codes
    /// </summary>
    public enum InstrumentSubscriptionErrorLevel : byte
    {
        /// <summary>
        /// Indiactes succesful subscribtion.
        /// </summary>
        None = 0,
        /// <summary>
        /// Instrument is not enabled for the requested symbol.
        /// </summary>
        NotEnabledForSubscriptionLevel,
        /// <summary>
        /// Symbol code provided in not valid. 
        /// </summary>
        InvalidInstrumentID
    };

    /// <summary>
    /// Defines an possible quote levels for <see cref="IInstrument"/> envents and properties.
    /// </summary>
    public enum InstrumentSubscriptionLevel : byte
    {
        /// <summary>
        /// Indicates the status of <see cref="IInstrument"/> subscription is unknown
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// None shares the value 0 with Unknown, so the two cannot be told apart at run time. A
        /// switch cannot have separate cases for both, and ToString on 0 may give either name.
        /// </summary>
        None = Unknown,

        /// <summary>
        /// Indicates new subscription request of TICK level was requested by the user.
        /// </summary>
        RealTimeTicks = 1,
        /// <summary>
        /// Indicates new subscription request of TICK and BBA level was requested by the user.
        /// </summary>
        RealTimeBestBidAskWithVolume = 2,
        /// <summary>
        /// Indicates new subscription request of DOM level was requested by the user.
        /// </summary>
        RealTimeDOM = 3,
        /// <summary>
        /// Resubscribe to recieve updates from DS
        /// </summary>
        Resubscribe = 4,
        /// <summary>
        /// Unsubscribe from recieve updates from DS
        /// </summary>
        Unsubscribe = 5
    }
}
