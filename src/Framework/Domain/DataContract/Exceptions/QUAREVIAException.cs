/*
 * Base exception of the reader errors: BitReader's ReadCountedByteArray and ReadString catch this
 * type to roll back the position.
 */
using System;
using System.Runtime.Serialization;


namespace QUAREVIA.Framework.Domain.DataContract.Exceptions
{
    [Serializable]
    public class QUAREVIAException : Exception
    {
        public QUAREVIAException()
        {
        }

        public QUAREVIAException(string message) : base(message)
        {
        }

        public QUAREVIAException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// The serialization constructor that the [Serializable] attribute needs to rebuild the
        /// exception.
        /// </summary>
        protected QUAREVIAException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    } // class QUAREVIAException
    
} // namespace QUAREVIA.Framework.Domain.DataContract.Exceptions
