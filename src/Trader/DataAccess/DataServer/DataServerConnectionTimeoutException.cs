using System;
using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;

namespace QUAREVIA.Trader.DataAccess.DataServer
{
    /// <summary>
    /// Raised when there is no data server responses during login procedure
    /// </summary>
    [Serializable]
    public class DataServerConnectionTimeoutException : QUAREVIAException
    {
        /// <summary>
        /// All three constructors pass straight to QUAREVIAException; the last keeps the underlying
        /// failure as the inner exception.
        /// </summary>
        public DataServerConnectionTimeoutException() { }
        public DataServerConnectionTimeoutException(string message) : base(message) { }
        public DataServerConnectionTimeoutException(string message, Exception innerException) : base(message, innerException) { }
    }
}
