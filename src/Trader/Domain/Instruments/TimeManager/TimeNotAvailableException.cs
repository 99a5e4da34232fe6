using System;
using System.Runtime.Serialization;

using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;

namespace QUAREVIA.Trader.Domain.Instruments.TimeManager
{
    /// <summary>
    /// Represents a failure for getting current time from time manager. 
    /// If thrown then may be there are no market data sources and no simulated time clock.
    /// </summary>
    [Serializable]
    public sealed class TimeNotAvailableException : QUAREVIAException
    {
        #region Constructor/Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeNotAvailableException"/> class.
        /// </summary>
        public TimeNotAvailableException()
        {
            // Do nothing...
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeNotAvailableException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public TimeNotAvailableException(string message)
            : base(message)
        {
            // Do nothing...
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeNotAvailableException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public TimeNotAvailableException(string message, Exception innerException)
            : base(message, innerException)
        {
            // Do nothing...
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeNotAvailableException"/> class.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The serialization context.</param>
        public TimeNotAvailableException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
            // Do nothing...
        }

        #endregion // Constructor/Destructor
    }//TimeNotAvailableException
}
