/*
 * Thrown by BitReader for out-of-range declared sizes and var-byte numbers longer than 64 bits.
 */
using System;


namespace QUAREVIA.Framework.Domain.DataContract.Exceptions
{
    public class UnrecognizedDataException : QUAREVIAException
    {
        public UnrecognizedDataException(string message) : base(message)
        {
        }
        public UnrecognizedDataException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    } // class UnrecognizedDataException
    
} // namespace QUAREVIA.Framework.Domain.DataContract.Exceptions
