/*
 * Exception for instrument metadata of an unexpected type; OptionInstrument throws it when an
 * instrument's metadata is not option metadata. Both constructors just pass their arguments to
 * QUAREVIAException.
 */
using System;
using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    [Serializable]
    public sealed class InvalidMetadataException : QUAREVIAException
    {
        public InvalidMetadataException(string message) : base(message)
        {

        }

        public InvalidMetadataException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
