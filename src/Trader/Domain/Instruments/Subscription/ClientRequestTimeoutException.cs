using System;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
    /// <summary>
    /// The data server did not answer a subscription request of an instrument in time (the subscription task expired).
    /// </summary>
    [Serializable]
    public sealed class ClientRequestTimeoutException : QUAREVIAException
    {
        /// <summary>
        /// The message is fixed; no inner exception or contract number is carried.
        /// </summary>
        public ClientRequestTimeoutException()
            : base("The data server did not answer the subscription request in time.")
        {
        }
    }
}
