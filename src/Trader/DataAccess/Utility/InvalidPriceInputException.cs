namespace QUAREVIA.Trader.DataAccess.Utility
{
    using System;

    using Core.Exceptions;
    using QUAREVIA.Framework.Domain.DataContract.Exceptions;

    /// <summary>
    /// The <see cref="InvalidPriceInputException"/> class defines wrongly given price for current instrument
    /// </summary>
    [Serializable]
    public sealed class InvalidPriceInputException : QUAREVIAException
    {
        /// <summary>
        /// Thrown by PriceScaleConversion.ToScaledPrice when entered text cannot be parsed for the
        /// price scale or does not fit the tick size.
        /// </summary>
        public InvalidPriceInputException(string message)
            : base(message)
        {
        }

        public InvalidPriceInputException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
