using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Trader.Domain.Instruments.Resources;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
    // Summary:
    //     Exception thrown when an instrument subscription is requested, but subscribing
    //     fails.
    public class InstrumentSubscriptionException : QUAREVIALocalizableException
    {
        /// <summary>
        /// The display name is the only format argument for the localized message key.
        /// </summary>
        internal InstrumentSubscriptionException(string instrumentDisplayName)
            : base("InstrumentSubscriptionException.Error.Msg", ResourceUtility.CommonResourceManager,
                new string[] { instrumentDisplayName }){}
    }
}
