/*
 * Maps each of three observer statuses one to one onto the matching value request state.
 */
namespace QUAREVIA.Market.Domain.Data
{
    using System;
    using QUAREVIA.Framework.Domain.DataContract.Observers;

    /// <summary>
    /// Provides methods for conversation of given <see cref="QUAREVIA.Framework.Domain.DataContract.Observers.ObserverStatus"/>.
    /// </summary>
    /// <remarks>Needed to prevent dependency on QUAREVIA.Framework.Domain.DataContract.Observers in presentation layer diagram.</remarks>
    public static class ObserverStatusConverter
    {
        public static ValueRequestState Convert(ObserverStatus observerStatus)
        {
            switch (observerStatus)
            {
                case ObserverStatus.DataRequestInProgress:
                    return ValueRequestState.RequestInProgress;
                case ObserverStatus.DataAvailable:
                    return ValueRequestState.Available;
                case ObserverStatus.DataUnavailable:
                    return ValueRequestState.Unavailable;
                default:
                    // Any other status value, such as an undefined value cast to the enum, throws
                    // with that value in the message instead of returning a default state.
                    throw new InvalidOperationException(string.Format(
                        "Invalid observer status came '{0}'.", observerStatus));
            }
        }
    }
}
