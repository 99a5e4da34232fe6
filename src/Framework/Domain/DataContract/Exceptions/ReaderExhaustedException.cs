/*
 * Thrown by BitReader when a read or move would pass the end of its window; as a QUAREVIAException
 * it triggers rollback.
 */
using System;


namespace QUAREVIA.Framework.Domain.DataContract.Exceptions
{
    public class ReaderExhaustedException : QUAREVIAException
    {
        public ReaderExhaustedException(string message) : base(message)
        {
        }
        public ReaderExhaustedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    } // class ReaderExhaustedException
    
} // namespace QUAREVIA.Framework.Domain.DataContract.Exceptions
