using System;


namespace QUAREVIA.Framework.Domain.DataContract.Exceptions
{
    /// <summary>
    /// Thrown when a dialogue message has no response route left to answer through.
    /// </summary>
    public class NoResponseRouteException : QUAREVIAException
    {
        /// <summary>
        /// The message is passed unchanged to the base exception.
        /// </summary>
        public NoResponseRouteException(string message) : base(message)
        {
        }
    } // class NoResponseRouteException
    
} // namespace QUAREVIA.Framework.Domain.DataContract.Exceptions
